// CRM stand-in (stubs/CrmServer): the SDK's IOrganizationService of one organization, answered from
// its store.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace CrmServer
{
    /// <summary>
    /// Execute answers RetrieveMultiple, ExecuteFetch, WhoAmI, RetrieveEntity,
    /// RetrieveAllEntities, ImportSolution and ExportSolution by request name, with the SDK's typed
    /// response where the SDK has one; further requests are added as the jobs need them. One
    /// request runs at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class OrganizationService : IOrganizationService
    {
        private readonly string organization;
        private readonly string folder;
        private readonly List<EntityMetadata> metadata;
        private readonly Store store;

        /// <summary>
        /// The service of one organization, its records in &lt;data folder&gt;/&lt;organization&gt;.
        /// </summary>
        public OrganizationService(string dataFolder, string organization, List<EntityMetadata> metadata)
        {
            this.organization = organization;
            folder = Path.Combine(dataFolder, organization);
            this.metadata = metadata;
            store = new Store(folder, PrimaryIdAttribute);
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
            Entity record = store.Records(entityName).FirstOrDefault(r => r.Id == id);
            if (record == null) throw Fault(entityName + " With Id = " + id + " Does Not Exist");
            return record;
        }

        /// <summary>
        /// Stores a new record; like CRM it gets an id if it has none, and statecode 0 (active)
        /// where its entity has a state.
        /// </summary>
        public Guid Create(Entity entity)
        {
            if (entity.Id != Guid.Empty && store.Records(entity.LogicalName).Any(r => r.Id == entity.Id)) throw Fault("Cannot insert duplicate key " + entity.Id);
            Entity record = new Entity(entity.LogicalName, entity.Id == Guid.Empty ? Guid.NewGuid() : entity.Id);
            record.Attributes.AddRange(entity.Attributes);
            record[PrimaryIdAttribute(entity.LogicalName)] = record.Id;
            EntityMetadata m = Find(entity.LogicalName);
            // Only statecode is defaulted; CRM also fills system columns such as createdon,
            // modifiedon and ownerid, which records created here lack.
            if (!record.Contains("statecode") && m != null && m.Attributes.Any(a => a.LogicalName == "statecode"))
            {
                record["statecode"] = new OptionSetValue(0);
            }
            store.Records(entity.LogicalName).Add(record);
            store.Save(entity.LogicalName);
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
            store.Save(entity.LogicalName);
        }

        /// <summary>
        /// Deleting a solution record uninstalls the solution: its file goes too.
        /// </summary>
        public void Delete(string entityName, Guid id)
        {
            Entity record = Record(entityName, id);
            if (entityName == "solution")
            {
                File.Delete(SolutionFile((string)record["uniquename"]));
            }
            store.Records(entityName).Remove(record);
            store.Save(entityName);
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            // CRM also answers FetchExpression and QueryByAttribute; here any query but a
            // QueryExpression is a fault.
            if (!(query is QueryExpression)) throw Fault("The CRM stand-in answers QueryExpression only, not " + query.GetType().Name);
            return Query.Run(store, (QueryExpression)query);
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            // Always faults, as does Disassociate below, whereas CRM links the records through the
            // relationship.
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
                    response.Results["FetchXmlResult"] = Fetch.Run(store, (string)request["FetchXml"]);
                    break;
                case "WhoAmI":
                    // These ids are hashed from the organization and a name, not taken from
                    // records in the store, whereas CRM returns the ids of real systemuser,
                    // businessunit and organization records.
                    response.Results["UserId"] = Id("systemuser");
                    response.Results["BusinessUnitId"] = Id("businessunit");
                    response.Results["OrganizationId"] = Id("organization");
                    break;
                case "RetrieveEntity":
                    EntityMetadata entity = Find((string)request["LogicalName"]);
                    if (entity == null) throw Fault("Could not find entity " + request["LogicalName"]);
                    response.Results["EntityMetadata"] = entity;
                    break;
                case "RetrieveVersion":
                    // The version comes from this process's app settings, not from a server, and
                    // is null when the setting is missing.
                    response.Results["Version"] = ConfigurationManager.AppSettings["Version"];
                    break;
                case "RetrieveAllEntities":
                    response.Results["EntityMetadata"] = metadata.ToArray();
                    break;
                case "ImportSolution":
                    ImportSolution((byte[])request["CustomizationFile"], request.Parameters.Contains("ImportJobId") ? (Guid)request["ImportJobId"] : Guid.NewGuid());
                    break;
                case "ExportSolution":
                    string file = SolutionFile((string)request["SolutionName"]);
                    if (!File.Exists(file)) throw Fault("The solution " + request["SolutionName"] + " does not exist");
                    response.Results["ExportSolutionFile"] = File.ReadAllBytes(file);
                    break;
                default:
                    // Requests not listed here fault, whereas CRM also answers others through
                    // Execute, such as Create and Update.
                    throw Fault("The CRM stand-in does not answer " + request.RequestName);
            }
            return response;
        }

        /// <summary>
        /// The file of an installed solution: &lt;data folder&gt;/&lt;organization&gt;/solutions/&lt;unique name&gt;.zip
        /// </summary>
        string SolutionFile(string uniqueName)
        {
            return Path.Combine(folder, "solutions", uniqueName + ".zip");
        }

        /// <summary>
        /// Installs a solution file (a zip with solution.xml and customizations.xml): keeps the file
        /// and a solution record with its unique name and version, and leaves an importjob record
        /// whose data tells the result; a file that is no solution fails the import.
        /// </summary>
        void ImportSolution(byte[] file, Guid importJobId)
        {
            XElement manifest = null;
            string error = null;
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(file), ZipArchiveMode.Read))
                {
                    // Only checks that both XML parts load; CRM applies the customizations, which
                    // this stub never reads.
                    manifest = XElement.Load(zip.GetEntry("solution.xml").Open()).Element("SolutionManifest");
                    XElement.Load(zip.GetEntry("customizations.xml").Open());
                }
            }
            catch (Exception ex)
            {
                error = "The file is not a solution: " + ex.Message;
            }
            string uniqueName = manifest != null ? (string)manifest.Element("UniqueName") : null;
            Entity job = new Entity("importjob", importJobId);
            job["solutionname"] = uniqueName;
            job["data"] = new XElement("importexportxml", new XElement("solutionManifests", new XElement("solutionManifest", new XElement("UniqueName", uniqueName),
                new XElement("result", new XAttribute("result", error == null ? "success" : "failure"), new XAttribute("errortext", error ?? ""))))).ToString();
            Create(job);
            if (error != null) throw Fault(error);

            Directory.CreateDirectory(Path.GetDirectoryName(SolutionFile(uniqueName)));
            File.WriteAllBytes(SolutionFile(uniqueName), file);
            Entity solution = store.Records("solution").FirstOrDefault(r => (string)r["uniquename"] == uniqueName);
            if (solution == null)
            {
                solution = new Entity("solution");
                solution["uniquename"] = uniqueName;
                solution.Id = Create(solution);
            }
            solution = new Entity("solution", solution.Id);
            solution["version"] = (string)manifest.Element("Version");
            solution["ismanaged"] = (string)manifest.Element("Managed") == "1";
            XElement name = manifest.Descendants("LocalizedName").FirstOrDefault();
            solution["friendlyname"] = name != null ? (string)name.Attribute("description") : uniqueName;
            Update(solution);
        }

        /// <summary>
        /// The same id for the same name within an organization, e.g. the calling user's.
        /// </summary>
        Guid Id(string name)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(organization + "/" + name)));
            }
        }
    }
}
