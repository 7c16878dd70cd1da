using System;
using System.Configuration;
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// The config tool's connection: its parameters come from the program's configuration file
    /// (appSettings CrmServerUrl, OrganisationName, OrganisationFriendlyName, UserName, Password,
    /// Domain, UseWebProxy).
    /// </summary>
    public partial class ManagedConnection
    {
        public static ManagedConnection GetManagedConnectionForConfig(eProduct inProduct, eProductType inProductType, bool inDebug, bool inFlag)
        {
            return GetManagedConnectionForConfig(inProduct, inProductType, inDebug, inFlag, null, false, false, false);
        }

        /// <summary>
        /// A named instance is the organization of that name on the configured server. With inDebug
        /// the whole process logs. The other flags change nothing.
        /// </summary>
        public static ManagedConnection GetManagedConnectionForConfig(eProduct inProduct, eProductType inProductType, bool inDebug, bool inFlag, string inInstanceName, bool inOtherFlag, bool inThirdFlag, bool inFourthFlag)
        {
            if (inDebug)
            {
                LogGlobal = true;
            }
            InitParameters parameters = new InitParameters();
            parameters.CrmServerUrl = ConfigurationManager.AppSettings["CrmServerUrl"];
            parameters.OrganisationName = string.IsNullOrEmpty(inInstanceName) ? ConfigurationManager.AppSettings["OrganisationName"] : inInstanceName;
            parameters.OrganisationFriendlyName = ConfigurationManager.AppSettings["OrganisationFriendlyName"];
            if (string.IsNullOrEmpty(parameters.OrganisationFriendlyName) || !string.IsNullOrEmpty(inInstanceName))
            {
                parameters.OrganisationFriendlyName = parameters.OrganisationName;
            }
            parameters.UserName = ConfigurationManager.AppSettings["UserName"];
            parameters.Password = ConfigurationManager.AppSettings["Password"];
            parameters.Domain = ConfigurationManager.AppSettings["Domain"];
            parameters.UseWebProxy = string.Equals(ConfigurationManager.AppSettings["UseWebProxy"], "true", StringComparison.OrdinalIgnoreCase);
            ManagedConnection connection = GetManagedConnection(inProduct, inProductType);
            connection.InitParameters = parameters;
            return connection;
        }
    }

    /// <summary>
    /// The kinds of CRM connection; only an online (federated) one limits the config tool.
    /// </summary>
    public static class ConnectionTypeKind
    {
        public enum CrmConnectionType
        {
            OnPremise,
            OnlineFederated
        }
    }
}
