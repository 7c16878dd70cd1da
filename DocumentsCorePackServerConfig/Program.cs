using System;
using System.Windows.Forms;
using DocumentsCorePackServerConfig.Forms;

namespace DocumentsCorePackServerConfig
{
    static class Program
    {
        /// <summary>
        /// Starts the configuration tool. Arguments: -debug (log to config.log in the installation
        /// folder), -instance &lt;organization&gt; (another organization of the CRM server), -server
        /// (server mode: no document features), -uninstall (run by the uninstaller), -nogui (a save
        /// goes on without its required settings).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            AppContext.IsDebugEnabled = Array.IndexOf(args, "-debug") >= 0;
            AppContext.BooIsServer = Array.IndexOf(args, "-server") >= 0;
            AppContext.IsUninstallSettings = Array.IndexOf(args, "-uninstall") >= 0;
            AppContext.DEBUG_NO_GUI_MESSAGES = Array.IndexOf(args, "-nogui") >= 0;
            int instance = Array.IndexOf(args, "-instance");
            if (instance >= 0 && instance + 1 < args.Length)
            {
                AppContext.InstanceName = args[instance + 1];
            }
            // The form calls CRM on its own thread; Mono's WCF client, waited for there, hangs
            // when the form's synchronization context is to run its completion.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
