using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.WebServiceClient;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// The organization service of a ManagedConnection: the CRM SDK's web client, plus Fetch.
    /// Requests of Microsoft.Crm.Sdk.Messages are sent by name (new OrganizationRequest("...")),
    /// as Mono's WCF client cannot serialize the typed ones.
    /// </summary>
    public class CrmCommunicator : OrganizationWebProxyClient
    {
        public CrmCommunicator(Uri serviceUrl, TimeSpan timeout) : base(serviceUrl, timeout, false)
        {
        }

        /// <summary>
        /// Runs a FetchXML query and returns its result as the resultset XML of ExecuteFetch,
        /// e.g. &lt;resultset morerecords="0"&gt;&lt;result&gt;...&lt;/result&gt;&lt;/resultset&gt;.
        /// </summary>
        public string Fetch(string fetchXml)
        {
            OrganizationRequest request = new OrganizationRequest("ExecuteFetch");
            request["FetchXml"] = fetchXml;
            return (string)Execute(request).Results["FetchXmlResult"];
        }
    }
}
