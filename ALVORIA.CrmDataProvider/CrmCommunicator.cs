using System;
using System.Threading;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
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

        // Mono's web requests go on in the caller's synchronization context: a WinForms program that
        // waits for a request on its UI thread would wait for itself. The requests run without it.

        protected override Guid CreateCore(Entity entity)
        {
            return WithoutSynchronizationContext(() => base.CreateCore(entity));
        }

        protected override Entity RetrieveCore(string entityName, Guid id, ColumnSet columnSet)
        {
            return WithoutSynchronizationContext(() => base.RetrieveCore(entityName, id, columnSet));
        }

        protected override EntityCollection RetrieveMultipleCore(QueryBase query)
        {
            return WithoutSynchronizationContext(() => base.RetrieveMultipleCore(query));
        }

        protected override void UpdateCore(Entity entity)
        {
            WithoutSynchronizationContext(() => { base.UpdateCore(entity); return true; });
        }

        protected override void DeleteCore(string entityName, Guid id)
        {
            WithoutSynchronizationContext(() => { base.DeleteCore(entityName, id); return true; });
        }

        protected override OrganizationResponse ExecuteCore(OrganizationRequest request)
        {
            return WithoutSynchronizationContext(() => base.ExecuteCore(request));
        }

        private static T WithoutSynchronizationContext<T>(Func<T> inRequest)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return inRequest();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
