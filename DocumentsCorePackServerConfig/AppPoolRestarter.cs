using System;
using System.IO;

namespace DocumentsCorePackServerConfig
{
    /// <summary>
    /// Makes the web application in the installation folder start again, so that it reads the new
    /// settings: a changed Web.config restarts an ASP.NET application on every host.
    /// </summary>
    internal static class AppPoolRestarter
    {
        public static void Restart(string applicationName)
        {
            string webConfig = Path.Combine(AppContext.Instance.InstallationDirectory, "Web.config");
            if (File.Exists(webConfig))
            {
                File.SetLastWriteTimeUtc(webConfig, DateTime.UtcNow);
            }
        }
    }
}
