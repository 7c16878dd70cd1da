using System;
using System.ServiceModel;
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;
using Microsoft.Xrm.Sdk;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// A program's connection to its CRM organization: one per process (Instance), set to a
    /// product by GetManagedConnection, reaching the organization service that InitParameters
    /// names. It connects when first used and again after ResetConnection.
    /// </summary>
    public partial class ManagedConnection
    {
        public delegate void MessageEvent(string inMessage);

        /// <summary>
        /// Progress messages of the connection, e.g. while it connects.
        /// </summary>
        public static event MessageEvent OnRaiseMessage;

        private static readonly object instanceLock = new object();
        private static ManagedConnection instance;
        private InitParameters initParameters = new InitParameters();
        private CrmCommunicator crmCommunicator;
        private bool connectionSuccess;
        private UserDebug debugUser;
        private TaggedDebugger debugScope;

        public static ManagedConnection Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new ManagedConnection();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// The connection of the process, now for the product.
        /// </summary>
        public static ManagedConnection GetManagedConnection(eProduct inProduct, eProductType inProductType)
        {
            Instance.Product = inProduct;
            return Instance;
        }

        /// <summary>
        /// Its one caller passes false, and asks for nothing more than the overload above gives.
        /// </summary>
        public static ManagedConnection GetManagedConnection(eProduct inProduct, eProductType inProductType, bool inFlag)
        {
            return GetManagedConnection(inProduct, inProductType);
        }

        public eProduct Product { get; set; }

        /// <summary>
        /// The product's name, as its settings record carries it.
        /// </summary>
        public string ProductDisplayName
        {
            get { return SettingsEntity.ProductName(Product); }
        }

        /// <summary>
        /// Setting other parameters drops the connection; the next call connects with them.
        /// </summary>
        public InitParameters InitParameters
        {
            get { return initParameters; }
            set
            {
                initParameters = value;
                ResetConnection();
            }
        }

        public CrmCommunicator CrmCommunicator
        {
            get
            {
                if (crmCommunicator == null)
                {
                    Connect();
                }
                return crmCommunicator;
            }
        }

        /// <summary>
        /// Whether the organization answered when the connection was made.
        /// </summary>
        public bool ConnectionSuccess
        {
            get
            {
                if (crmCommunicator == null)
                {
                    Connect();
                }
                return connectionSuccess;
            }
        }

        public void ResetConnection()
        {
            if (crmCommunicator != null)
            {
                crmCommunicator.Abort();
            }
            crmCommunicator = null;
            connectionSuccess = false;
        }

        public void ResetConnection(InitParameters inParameters)
        {
            InitParameters = inParameters;
        }

        private void Connect()
        {
            RaiseMessage("Connect to " + InitParameters.OrganizationServiceUrl);
            crmCommunicator = new CrmCommunicator(new Uri(InitParameters.OrganizationServiceUrl), TimeSpan.FromMilliseconds(InitParameters.TimeOut));
            ((BasicHttpBinding)crmCommunicator.Endpoint.Binding).UseDefaultWebProxy = InitParameters.UseWebProxy;
            try
            {
                crmCommunicator.Execute(new OrganizationRequest("WhoAmI"));
                connectionSuccess = true;
            }
            catch (Exception ex)
            {
                DebugMsg("Connection to " + InitParameters.OrganizationServiceUrl + " failed: " + ex.Message);
                RaiseMessage("Connection failed: " + ex.Message);
            }
        }

        internal static void RaiseMessage(string inMessage)
        {
            MessageEvent handler = OnRaiseMessage;
            if (handler != null)
            {
                handler(inMessage);
            }
        }

        /// <summary>
        /// Is debugging on (the BrimeZa logging).
        /// </summary>
        public static bool DebugMode
        {
            get { return Debugger.DebuggingIsActive; }
            set { Debugger.DebuggingIsActive = value; }
        }

        /// <summary>
        /// Logs everything: debugging on for the whole process.
        /// </summary>
        public static bool LogGlobal
        {
            get { return Debugger.DebuggingIsActive; }
            set { Debugger.DebuggingIsActive = value; }
        }

        /// <summary>
        /// The static log's file name.
        /// </summary>
        public string DebugFileName
        {
            get { return Debugger.StaticDebugFileName; }
            set { Debugger.StaticDebugFileName = value; }
        }

        /// <summary>
        /// Writes a line to the connection's log, InitParameters.DebugFileName (else the user's log).
        /// </summary>
        public void DebugMsg(string inMessage)
        {
            string fileName = InitParameters.DebugFileName;
            UserDebug user = string.IsNullOrEmpty(fileName) ? Debugger.UserDebugger : Debugger.UserDebuggerWithSpecificLogFile(fileName);
            if (debugUser != user)
            {
                // A scope of its own level, as the static log's, that stays open for the connection.
                debugUser = user;
                debugScope = new TaggedDebugger(user, 0);
                debugScope.MethodName = "ManagedConnection";
            }
            debugScope.Information(inMessage);
        }
    }
}
