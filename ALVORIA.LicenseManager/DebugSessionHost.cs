    using ALVORIA.CrmDataProvider;
    using ALVORIA.CrmDataProvider.BrimeZa;
    
    namespace ALVORIA.LicenseManager
    {
        /// <summary>
        /// Singleton để sử dụng cho ALVORIA: Instance, ManagedConnection
        /// </summary>
        public partial class DebugSessionHost
        {
            /// <summary>
            /// Lấy singleton "connection ALVORIA: Managed Connection"
            /// </summary>
            private ManagedConnection managedConnection;
            /// <summary>
            /// Bộ singleton quản lí ALVORIA
            /// </summary>
            private static readonly DebugSessionHost instance;
        
            /// <summary>
            /// The static constructor runs once per AppDomain, before the first access to Instance,
            /// so exactly one DebugSessionHost exists for the process.
            /// </summary>
            static DebugSessionHost()
            {
                DebugSessionHost.instance = new DebugSessionHost();
            }

            /// <summary>
            /// The private constructor keeps outside code from creating more hosts, so every caller
            /// shares the same managedConnection and defaultDebug.
            /// </summary>
            private DebugSessionHost()
            {
            }
            /// <summary>
            /// Truy cập các chức năng singleton quản lý
            /// </summary>
            public static DebugSessionHost Instance
            {
                get
                {
                    return DebugSessionHost.instance;
                }
            }

            /// <summary>
            /// Singleton Debugger
            /// </summary>
            public MemberDebugger DefaultDebugger
            {
                get
                {
                    // The null check is locked, so two threads arriving together start one session.
                    lock (this)
                    {
                        if (defaultDebug == null)
                        {
                            defaultDebug = mainDebugger.StartMemberDebugging("DefaultDebugger");
                        }
                    }
                    return defaultDebug;
                }
            }
        }
    }
