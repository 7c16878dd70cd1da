/*
 * Loads the Web.config in a given folder, or starts an empty configuration root when none exists,
 * and adds or updates appSettings entries in memory. Nothing reaches disk until SaveWebConfig is
 * called, which can first copy the old file to a .bak. Every setting written and every save is
 * reported through OnLog.
 */
using System.IO;
using System.Xml;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// Edits the appSettings of the Web.config in a folder (the web application's).
    /// </summary>
    public class WebConfigWriter
    {
        public delegate void LogEvent(string message);

        /// <summary>
        /// With no subscriber attached, messages are dropped silently.
        /// </summary>
        public event LogEvent OnLog;

        private readonly string path;
        private readonly XmlDocument config = new XmlDocument();

        public WebConfigWriter(string directory)
        {
            path = Path.Combine(directory, "Web.config");
            if (File.Exists(path))
            {
                config.Load(path);
            }
            else
            {
                // The empty root keeps DocumentElement non-null for later edits; the file itself
                // only appears on save.
                config.AppendChild(config.CreateElement("configuration"));
            }
        }

        public void EditWebConfigByAddOrUpdateAppSetting(string key, string value)
        {
            XmlElement appSettings = (XmlElement)config.DocumentElement.SelectSingleNode("appSettings");
            if (appSettings == null)
            {
                appSettings = (XmlElement)config.DocumentElement.AppendChild(config.CreateElement("appSettings"));
            }
            XmlElement setting = null;
            // Keys match case-insensitively and the loop never breaks, so among duplicate keys the
            // last one is updated; existing "Debug" matches key "debug" and keeps its spelling.
            foreach (XmlElement add in appSettings.SelectNodes("add"))
            {
                if (add.GetAttribute("key").ToLower() == key.ToLower())
                {
                    setting = add;
                }
            }
            if (setting == null)
            {
                setting = (XmlElement)appSettings.AppendChild(config.CreateElement("add"));
                setting.SetAttribute("key", key);
            }
            setting.SetAttribute("value", value);
            Log("appSetting " + key + " = " + value);
        }

        /// <summary>
        /// Writes the file, keeping the previous one as Web.config.bak where asked to.
        /// </summary>
        public void SaveWebConfig(bool backup)
        {
            if (backup && File.Exists(path))
            {
                // Overwrite is true, so an older backup is replaced.
                File.Copy(path, path + ".bak", true);
            }
            config.Save(path);
            Log("saved " + path);
        }

        private void Log(string message)
        {
            // Copying to a local keeps the handler from changing between the null check and the
            // call.
            LogEvent handler = OnLog;
            if (handler != null)
            {
                handler(message);
            }
        }
    }
}
