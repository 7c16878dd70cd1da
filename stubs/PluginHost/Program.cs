// Stand-in for the CRM server's part in running a plug-in, which cannot be had here: it creates a record in the CRM
// organization (the CRM stand-in), then builds the execution context of a plug-in step on Create (synchronous,
// post-operation, no sandbox) and calls the plug-in's Execute, as CRM does. The example of the CRM plug-in:
//   PluginHost.exe <CRM server URL> <organization> <entity> [<attribute>=<value> ...]
// creates the record and runs ALVORIA.Plugins.NoSandbox.DirectoryCreatePlugin for it.
using System;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.Plugins.NoSandbox;
using Microsoft.Xrm.Sdk;

namespace PluginHost
{
    public class PluginHost : IServiceProvider, IOrganizationServiceFactory
    {
        private readonly ManagedConnection connection = new ManagedConnection();
        private PluginExecutionContext context;

        public PluginHost(string inCrmServerUrl, string inOrganization)
        {
            InitParameters parameters = new InitParameters();
            parameters.CrmServerUrl = inCrmServerUrl;
            parameters.OrganisationName = inOrganization;
            connection.InitParameters = parameters;
        }

        /// <summary>
        /// Creates the record, then runs the plug-in for the Create.
        /// </summary>
        public Guid Create(IPlugin inPlugin, Entity inRecord)
        {
            Guid id = connection.CrmCommunicator.Create(inRecord);
            OrganizationResponse whoAmI = connection.CrmCommunicator.Execute(new OrganizationRequest("WhoAmI"));
            context = new PluginExecutionContext();
            context.MessageName = "Create";
            context.Stage = 40;
            context.IsolationMode = 1;
            context.Depth = 1;
            context.PrimaryEntityName = inRecord.LogicalName;
            context.PrimaryEntityId = id;
            context.InputParameters["Target"] = inRecord;
            context.OutputParameters["id"] = id;
            context.UserId = context.InitiatingUserId = (Guid)whoAmI["UserId"];
            context.BusinessUnitId = (Guid)whoAmI["BusinessUnitId"];
            context.OrganizationId = (Guid)whoAmI["OrganizationId"];
            context.OrganizationName = connection.InitParameters.OrganisationName;
            context.RequestId = context.CorrelationId = context.OperationId = Guid.NewGuid();
            context.OperationCreatedOn = DateTime.UtcNow;
            inPlugin.Execute(this);
            return id;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IPluginExecutionContext))
            {
                return context;
            }
            return serviceType == typeof(IOrganizationServiceFactory) ? this : null;
        }

        public IOrganizationService CreateOrganizationService(Guid? userId)
        {
            return connection.CrmCommunicator;
        }

        static void Main(string[] args)
        {
            Entity record = new Entity(args[2]);
            for (int i = 3; i < args.Length; i++)
            {
                record[args[i].Substring(0, args[i].IndexOf('='))] = args[i].Substring(args[i].IndexOf('=') + 1);
            }
            Guid id = new PluginHost(args[0], args[1]).Create(new DirectoryCreatePlugin(), record);
            Console.WriteLine("Created " + args[2] + " " + id.ToString("B") + " and ran DirectoryCreatePlugin for it");
        }
    }

    /// <summary>
    /// The context CRM hands a plug-in.
    /// </summary>
    public class PluginExecutionContext : IPluginExecutionContext
    {
        public int Stage { get; set; }
        public IPluginExecutionContext ParentContext { get; set; }
        public int Mode { get; set; }
        public int IsolationMode { get; set; }
        public int Depth { get; set; }
        public string MessageName { get; set; }
        public string PrimaryEntityName { get; set; }
        public Guid? RequestId { get; set; }
        public string SecondaryEntityName { get; set; }
        public ParameterCollection InputParameters { get; } = new ParameterCollection();
        public ParameterCollection OutputParameters { get; } = new ParameterCollection();
        public ParameterCollection SharedVariables { get; } = new ParameterCollection();
        public Guid UserId { get; set; }
        public Guid InitiatingUserId { get; set; }
        public Guid BusinessUnitId { get; set; }
        public Guid OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public Guid PrimaryEntityId { get; set; }
        public EntityImageCollection PreEntityImages { get; } = new EntityImageCollection();
        public EntityImageCollection PostEntityImages { get; } = new EntityImageCollection();
        public EntityReference OwningExtension { get; set; }
        public Guid CorrelationId { get; set; }
        public bool IsExecutingOffline { get; set; }
        public bool IsOfflinePlayback { get; set; }
        public bool IsInTransaction { get; set; }
        public Guid OperationId { get; set; }
        public DateTime OperationCreatedOn { get; set; }
    }
}
