using System;
using System.Net;

namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// The parameters of a CRM connection. The config tool hands them to the TemplateImporter in
    /// InitParameters.dat (BinaryFormatter), so they are serializable and live in this library.
    /// </summary>
    [Serializable]
    public partial class InitParameters
    {
        public InitParameters()
        {
            TimeOut = 120000;
        }

        /// <summary>
        /// The CRM server, e.g. http://127.0.0.1:5555
        /// </summary>
        public string CrmServerUrl { get; set; }

        public string OrganisationName { get; set; }

        public string OrganisationFriendlyName { get; set; }

        /// <summary>
        /// The organization service of OrganisationName on CrmServerUrl.
        /// </summary>
        public string OrganizationServiceUrl
        {
            get { return CrmServerUrl.TrimEnd('/') + "/" + OrganisationName + "/XRMServices/2011/Organization.svc/web"; }
        }

        /// <summary>
        /// Host and port of the CRM server, as CrmServerUrl names it.
        /// </summary>
        public string AccessibleCrmServerName
        {
            get { return new Uri(CrmServerUrl).Authority; }
        }

        public string CrmDiscoveryName
        {
            get { return AccessibleCrmServerName; }
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        /// <summary>
        /// Use the credentials of the running process (the web app's) instead of the user name.
        /// </summary>
        public bool WebServiceIntegratedSecurity { get; set; }

        public ICredentials LoginCredentials
        {
            get
            {
                if (WebServiceIntegratedSecurity || string.IsNullOrEmpty(UserName))
                {
                    return CredentialCache.DefaultCredentials;
                }
                return new NetworkCredential(UserName, Password, Domain);
            }
        }

        /// <summary>
        /// Go through the system's web proxy; off, the CRM server is called directly.
        /// </summary>
        public bool UseWebProxy { get; set; }

        /// <summary>
        /// Time a CRM call may take, in milliseconds.
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// Log file of the connection's debug messages; empty, the user's log.
        /// </summary>
        public string DebugFileName { get; set; }
    }
}
