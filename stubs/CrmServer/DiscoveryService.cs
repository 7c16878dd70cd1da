// CRM stand-in (stubs/CrmServer): the SDK's IDiscoveryService, listing the organizations the stand-in
// serves, as a CRM server's discovery service lists its organizations.
using System.ServiceModel;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Discovery;

namespace CrmServer
{
    /// <summary>
    /// Execute answers RetrieveOrganizations: one detail per organization served, named by its
    /// unique name.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class DiscoveryService : IDiscoveryService
    {
        private readonly string[] organizations;

        public DiscoveryService(string[] organizations)
        {
            this.organizations = organizations;
        }

        public DiscoveryResponse Execute(DiscoveryRequest request)
        {
            if (!(request is RetrieveOrganizationsRequest))
            {
                string message = "The CRM stand-in's discovery answers RetrieveOrganizations only, not " + request.GetType().Name;
                throw new FaultException<DiscoveryServiceFault>(new DiscoveryServiceFault { Message = message }, new FaultReason(message));
            }
            RetrieveOrganizationsResponse response = new RetrieveOrganizationsResponse();
            response.Details = new OrganizationDetailCollection();
            foreach (string organization in organizations)
            {
                response.Details.Add(new OrganizationDetail { UniqueName = organization.Trim(), UrlName = organization.Trim(), FriendlyName = organization.Trim() });
            }
            return response;
        }
    }
}
