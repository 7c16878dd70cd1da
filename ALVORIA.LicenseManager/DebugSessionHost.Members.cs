using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.BrimeZa;

namespace ALVORIA.LicenseManager
{
    /// <summary>
    /// The rest of the licence manager's host: its connection, whose licence check is the licence
    /// service, and its logging, the user's BrimeZa log.
    /// </summary>
    public partial class DebugSessionHost
    {
        /// <summary>
        /// The root logger: the debug context of the user.
        /// </summary>
        private readonly UserDebug mainDebugger = Debugger.UserDebugger;

        private MemberDebugger defaultDebug;

        /// <summary>
        /// Starts the member scopes of the licence manager.
        /// </summary>
        public UserDebug MainDebugger
        {
            get { return mainDebugger; }
        }

        public ManagedConnection DefaultManagedConnection
        {
            get { return managedConnection; }
            set { managedConnection = value; }
        }

        /// <summary>
        /// Checks licence keys: the licence check of the connection.
        /// </summary>
        public ManagedConnection LicenseService
        {
            get { return managedConnection; }
        }
    }
}
