// CRM stand-in (stubs/CrmServer): the SDK's IOrganizationService, answered from the store of the
// organization a request is addressed to (the first segment of the endpoint's path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace CrmServer
{
    /// <summary>
    /// Execute answers RetrieveMultiple, ExecuteFetch, WhoAmI, RetrieveEntity and
    /// RetrieveAllEntities by request name, with the SDK's typed response where the SDK has one;
    /// further requests are added as the jobs need them. One request runs at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class OrganizationService : IOrganizationService
    {
        private readonly string dataFolder;
        private readonly List<EntityMetadata> metadata;
        private readonly Dictionary<string, Store> stores = new Dictionary<string, Store>(StringComparer.OrdinalIgnoreCase);

        public OrganizationService(string dataFolder, string metadataFile)
        {
            this.dataFolder = dataFolder;
            metadata = Metadata.Load(metadataFile);
        }

        string Organization
        {
            get { return OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri.Segments[1].TrimEnd('/'); }
        }

        Store Store
        {
            get
            {
                Store store;
                if (!stores.TryGetValue(Organization, out store))
                {
                    store = new Store(Path.Combine(dataFolder, Organization), PrimaryIdAttribute);
                    stores[Organization] = store;
                }
                return store;
            }
        }

        EntityMetadata Find(string entityName)
        {
            return metadata.FirstOrDefault(m => m.LogicalName == entityName);
        }

        string PrimaryIdAttribute(string entityName)
        {
            EntityMetadata entity = Find(entityName);
            return entity != null ? entity.PrimaryIdAttribute : entityName + "id";
        }

        static FaultException<OrganizationServiceFault> Fault(string message)
        {
            return new FaultException<OrganizationServiceFault>(new OrganizationServiceFault { Message = message }, new FaultReason(message));
        }

        Entity Record(string entityName, Guid id)
        {
            Entity record = Store.Records(entityName).FirstOrDefault(r => r.Id == id);
            if (record == null) throw Fault(entityName + " With Id = " + id + " Does Not Exist");
            return record;
        }

        /// <summary>
        /// Stores a new record; like CRM it gets an id if it has none, and statecode 0 (active)
        /// where its entity has a state.
        /// </summary>
        public Guid Create(Entity entity)
        {
            if (entity.Id != Guid.Empty && Store.Records(entity.LogicalName).Any(r => r.Id == entity.Id)) throw Fault("Cannot insert duplicate key " + entity.Id);
            Entity record = new Entity(entity.LogicalName, entity.Id == Guid.Empty ? Guid.NewGuid() : entity.Id);
            record.Attributes.AddRange(entity.Attributes);
            record[PrimaryIdAttribute(entity.LogicalName)] = record.Id;
            EntityMetadata m = Find(entity.LogicalName);
            if (!record.Contains("statecode") && m != null && m.Attributes.Any(a => a.LogicalName == "statecode"))
            {
                record["statecode"] = new OptionSetValue(0);
            }
            Store.Records(entity.LogicalName).Add(record);
            Store.Save(entity.LogicalName);
            return record.Id;
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            return Query.Project(Record(entityName, id), columnSet);
        }

        public void Update(Entity entity)
        {
            Entity record = Record(entity.LogicalName, entity.Id);
            foreach (KeyValuePair<string, object> a in entity.Attributes)
            {
                record[a.Key] = a.Value;
            }
            Store.Save(entity.LogicalName);
        }

        public void Delete(string entityName, Guid id)
        {
            Store.Records(entityName).Remove(Record(entityName, id));
            Store.Save(entityName);
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            if (!(query is QueryExpression)) throw Fault("The CRM stand-in answers QueryExpression only, not " + query.GetType().Name);
            return Query.Run(Store, (QueryExpression)query);
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw Fault("The CRM stand-in does not associate records");
        }

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw Fault("The CRM stand-in does not disassociate records");
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            Type typed = typeof(OrganizationResponse).Assembly.GetType("Microsoft.Xrm.Sdk.Messages." + request.RequestName + "Response");
            OrganizationResponse response = typed != null ? (OrganizationResponse)Activator.CreateInstance(typed) : new OrganizationResponse();
            response.ResponseName = request.RequestName;
            switch (request.RequestName)
            {
                case "RetrieveMultiple":
                    response.Results["EntityCollection"] = RetrieveMultiple((QueryBase)request["Query"]);
                    break;
                case "ExecuteFetch":
                    response.Results["FetchXmlResult"] = Fetch.Run(Store, (string)request["FetchXml"]);
                    break;
                case "WhoAmI":
                    response.Results["UserId"] = Id("systemuser");
                    response.Results["BusinessUnitId"] = Id("businessunit");
                    response.Results["OrganizationId"] = Id("organization");
                    break;
                case "RetrieveEntity":
                    EntityMetadata entity = Find((string)request["LogicalName"]);
                    if (entity == null) throw Fault("Could not find entity " + request["LogicalName"]);
                    response.Results["EntityMetadata"] = entity;
                    break;
                case "RetrieveAllEntities":
                    response.Results["EntityMetadata"] = metadata.ToArray();
                    break;
                default:
                    throw Fault("The CRM stand-in does not answer " + request.RequestName);
            }
            return response;
        }

        /// <summary>
        /// The same id for the same name within an organization, e.g. the calling user's.
        /// </summary>
        Guid Id(string name)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Organization + "/" + name)));
            }
        }
    }
}
