using System;
using System.Windows;

namespace DCPTemplateViewer
{
    /// <summary>
    /// Entry point of the viewer's XAP, which the host page opened by the ribbon's
    /// StartTemplateViewer loads: on start-up it reads the context (Connection) and starts loading
    /// the user's labels (SettingsEntity).
    /// </summary>
    public class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Connection con = new Connection();

            // The labels hang on the product's settings record, named "DocumentsCorePack" with
            // product type "server", the record the plug-in reads its settings from.
            SettingsEntity.Instance(con).RetrieveDCPSettingsKeyGuidBegin("DocumentsCorePack", "server");
        }
    }
}
