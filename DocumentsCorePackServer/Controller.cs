using System;
using System.Web;
using System.Web.Configuration;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;

namespace DocumentsCorePackServer
{
    /// <summary>
    /// The web app's state of one session (Instance): the CRM connection, restored to the session's
    /// organization (Session ORGNAME, which every page puts from its query) on the CRM server that
    /// web.config names (appSetting CrmServerUrl); the settings the config tool keeps in CRM; the
    /// translation; the device name the bootstrapper found; the document summary's "show empty".
    /// </summary>
    public partial class Controller
    {
        private readonly Translation translation = new Translation(string.Empty, string.Empty);

        public static Controller Instance
        {
            get
            {
                Controller controller = HttpContext.Current.Session["Controller"] as Controller;
                if (controller == null)
                {
                    controller = new Controller();
                    HttpContext.Current.Session["Controller"] = controller;
                }
                return controller;
            }
        }

        /// <summary>
        /// Debugging on, as the config tool sets it (web.config appSetting debug).
        /// </summary>
        public static bool Debug
        {
            get { return "true".Equals(WebConfigurationManager.AppSettings["debug"], StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// The connection of the web app (ManagedConnection.Instance), for the session's organization.
        /// </summary>
        public ManagedConnection ManagedConnection
        {
            get
            {
                ManagedConnection connection = ManagedConnection.GetManagedConnection(eProduct.DocumentsCorePackServer, eProductType.Server);
                string organisationName = HttpContext.Current.Session["ORGNAME"] as string;
                if (connection.InitParameters.OrganisationName != organisationName)
                {
                    InitParameters parameters = new InitParameters();
                    parameters.CrmServerUrl = WebConfigurationManager.AppSettings["CrmServerUrl"];
                    parameters.OrganisationName = organisationName;
                    connection.InitParameters = parameters;
                }
                return connection;
            }
        }

        /// <summary>
        /// The labels. The translation reads them through ManagedConnection.Instance, so that is
        /// restored to the session's organization first.
        /// </summary>
        public Translation Translation
        {
            get
            {
                ManagedConnection restored = ManagedConnection;
                return translation;
            }
        }

        /// <summary>
        /// A setting of the product, as the config tool writes it into CRM; "" where it is not set.
        /// The settings are read once per request.
        /// </summary>
        public string f_GetWebConfigEntry(string key)
        {
            SettingsEntity settings = HttpContext.Current.Items["SettingsEntity"] as SettingsEntity;
            if (settings == null)
            {
                settings = SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePackServer, eProductType.Server, ManagedConnection, false, false);
                HttpContext.Current.Items["SettingsEntity"] = settings;
            }
            return settings == null ? string.Empty : settings.GetValue(key, string.Empty);
        }

        /// <summary>
        /// The name of the client device, set by the bootstrapper (PerDeviceBootStrap.ParseDeviceName).
        /// </summary>
        public string ClientNameFromBootStrapper { get; set; }

        public bool ShowEmptyEntities { get; set; }

        /// <summary>
        /// Entities made in the organization have type codes from 10000 on.
        /// </summary>
        public bool IsCustomEntity(string objectTypeCode)
        {
            int code;
            return int.TryParse(objectTypeCode, out code) && code >= 10000;
        }
    }
}
