using System;
using System.Data;
using System.IO;
using System.Web.UI;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;
using CrmDataProvider.Translation;

namespace CrmTranslator
{
    /// <summary>
    /// Translates labels by name, in the language that the settings of the connection's product
    /// name (key Language, as the config tool writes it): the language file
    /// localization\&lt;Language&gt;.xml in the program's folder (the web app's root). A name the
    /// file does not hold keeps its default text.
    /// </summary>
    public class Translator
    {
        private readonly ManagedConnection connection;
        private DSLanguage language;

        internal readonly InitParameters Parameters;
        internal readonly eProduct Product;

        public Translator(ManagedConnection inConnection)
        {
            connection = inConnection;
            Parameters = inConnection.InitParameters;
            Product = inConnection.Product;
        }

        /// <summary>
        /// The label of the name (names compare without case), else the default.
        /// </summary>
        public string GetString(string inName, string inDefault)
        {
            foreach (DataRow label in Language.Tables["LabelValues"].Rows)
            {
                if (string.Equals(label["name"] as string, inName, StringComparison.OrdinalIgnoreCase))
                {
                    return label["value"] as string;
                }
            }
            return inDefault;
        }

        /// <summary>
        /// Gives each text control, and those within it, the label named by its ID.
        /// </summary>
        public void TranslateControls(ControlCollection inControls)
        {
            foreach (Control control in inControls)
            {
                ITextControl textControl = control as ITextControl;
                if (textControl != null && control.ID != null)
                {
                    textControl.Text = GetString(control.ID, textControl.Text);
                }
                TranslateControls(control.Controls);
            }
        }

        /// <summary>
        /// The labels, read once; where the settings cannot be read, none this time.
        /// </summary>
        private DSLanguage Language
        {
            get
            {
                if (language != null)
                {
                    return language;
                }
                DSLanguage loaded = new DSLanguage();
                try
                {
                    SettingsEntity settings = SettingsEntity.RetrieveSettingsEntity(Product, eProductType.Server, connection, false, false);
                    string name = settings == null ? null : settings.GetValue("Language");
                    string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localization", name + ".xml");
                    if (!string.IsNullOrEmpty(name) && File.Exists(file))
                    {
                        loaded.ReadXml(file);
                    }
                    language = loaded;
                }
                catch (Exception ex)
                {
                    connection.DebugMsg("Translator: no labels, " + ex.Message);
                }
                return loaded;
            }
        }
    }
}
