using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using ALVORIA.CrmDataProvider.Helper;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.WebServiceClient;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// A communicator bound to no organization, made for one call: it asks the CRM server's
    /// discovery service which organizations the server holds.
    /// </summary>
    public class CrmCommunicatorVolatile
    {
        /// <summary>
        /// The organizations of the CRM server the parameters name; where they name none, of the
        /// server in the program's appSetting CrmServerUrl, which the parameters then keep, so that
        /// connecting to each organization found reaches the same server.
        /// </summary>
        public IEnumerable<OrganizationDetail> CrmOrganisations(InitParameters inParameters)
        {
            if (string.IsNullOrEmpty(inParameters.CrmServerUrl))
            {
                inParameters.CrmServerUrl = ConfigurationManager.AppSettings["CrmServerUrl"];
            }
            Uri discoveryUrl = new Uri(inParameters.CrmServerUrl.TrimEnd('/') + "/XRMServices/2011/Discovery.svc/web");
            using (DiscoveryWebProxyClient client = new DiscoveryWebProxyClient(discoveryUrl, TimeSpan.FromMilliseconds(inParameters.TimeOut)))
            {
                ((BasicHttpBinding)client.Endpoint.Binding).UseDefaultWebProxy = inParameters.UseWebProxy;
                return ((RetrieveOrganizationsResponse)client.Execute(new RetrieveOrganizationsRequest())).Details;
            }
        }
    }

    public partial class ManagedConnection
    {
        public CrmCommunicatorVolatile CrmCommunicatorVolatile
        {
            get { return new CrmCommunicatorVolatile(); }
        }
    }
}
