namespace ALVORIA.CrmDataProvider.Config
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Principal;

    /// <summary>
    /// Windows logon of another account (advapi32 LogonUser) and impersonation of it on the
    /// current thread. Where the Windows logon is missing (Linux), the logon fails: no context.
    /// </summary>
    public static class ImpersonateUser
    {
        public enum LogonType
        {
            LOGON32_LOGON_INTERACTIVE = 2,
            LOGON32_LOGON_NETWORK = 3,
            LOGON32_LOGON_BATCH = 4,
            LOGON32_LOGON_NEW_CREDENTIALS = 9
        }

        public enum LogonProvider
        {
            LOGON32_PROVIDER_DEFAULT = 0,
            LOGON32_PROVIDER_WINNT50 = 3
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Ends any impersonation of the current thread.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool RevertToSelf();

        /// <summary>
        /// The impersonation of ImpersonateForWebApp, kept per thread until UndoImpersonation.
        /// </summary>
        [ThreadStatic]
        private static WindowsImpersonationContext impersonationContext;

        /// <summary>
        /// Impersonates the account on this thread until UndoImpersonation; false if the logon fails.
        /// </summary>
        public static bool ImpersonateForWebApp(string userName, string domain, string password, LogonType logonType, LogonProvider logonProvider)
        {
            impersonationContext = Impersonate(domain, userName, password, logonType, logonProvider);
            return impersonationContext != null;
        }

        /// <summary>
        /// Impersonates the account on this thread; the caller ends it with Undo(). Null if the logon fails.
        /// </summary>
        public static WindowsImpersonationContext Impersonate(string domain, string userName, string password, LogonType logonType, LogonProvider logonProvider)
        {
            IntPtr token;
            try
            {
                if (!LogonUser(userName, domain, password, (int)logonType, (int)logonProvider, out token))
                {
                    return null;
                }
            }
            catch (DllNotFoundException)
            {
                // no Windows logon on this system
                return null;
            }
            try
            {
                return WindowsIdentity.Impersonate(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }

        public static void UndoImpersonation()
        {
            if (impersonationContext != null)
            {
                impersonationContext.Undo();
                impersonationContext = null;
            }
        }
    }
}
