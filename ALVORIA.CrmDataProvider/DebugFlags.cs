using ALVORIA.CrmDataProvider.BrimeZa;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// The config tool's names for the BrimeZa logging. Its callers ask the one switch under many
    /// names: each of them is Debugger.DebuggingIsActive.
    /// </summary>
    public static class DebugFlags
    {
        public static bool IsDebug() { return Debugger.DebuggingIsActive; }

        public static bool IsDebugMode() { return Debugger.DebuggingIsActive; }

        public static bool IsActive() { return Debugger.DebuggingIsActive; }

        public static bool IsEnabled() { return Debugger.DebuggingIsActive; }

        public static bool EnableDebugging() { return Debugger.DebuggingIsActive; }

        public static bool DebugEnabled() { return Debugger.DebuggingIsActive; }

        public static bool IsVerboseDebug() { return Debugger.DebuggingIsActive; }

        public static bool IsDebugEnabled() { return Debugger.DebuggingIsActive; }

        public static bool IsNetworkDebugCRMAddins() { return Debugger.DebuggingIsActive; }

        public static bool IsSharePointDebugModeOn() { return Debugger.DebuggingIsActive; }

        public static void SetEnabled(bool inEnabled)
        {
            Debugger.DebuggingIsActive = inEnabled;
        }

        /// <summary>
        /// Are exceptions rethrown after they are logged.
        /// </summary>
        public static bool ThrowExceptions()
        {
            return Debugger.ThrowOnException;
        }

        public static void SetLogDirectory(string inDirectory)
        {
            Debugger.DebugFolderLocation = inDirectory;
        }

        /// <summary>
        /// The user's log, whose DebugFileName names its file.
        /// </summary>
        public static DebugManager GetSettings()
        {
            return DebugManager.GetDebugManager();
        }

        /// <summary>
        /// The user's debug context, which starts member scopes.
        /// </summary>
        public static UserDebug GetDebugContext()
        {
            return Debugger.UserDebugger;
        }

        /// <summary>
        /// A scope on the user's log, at its own level.
        /// </summary>
        public static MemberDebugger GetLogger()
        {
            TaggedDebugger logger = new TaggedDebugger(Debugger.UserDebugger, 0);
            logger.MethodName = "DebugFlags";
            return logger;
        }

        /// <summary>
        /// The licence manager's names: are its members traced (debugging on).
        /// </summary>
        public static bool GetTraceMethods() { return Debugger.DebuggingIsActive; }

        public static void SetTraceMethods(bool inTrace)
        {
            Debugger.DebuggingIsActive = inTrace;
        }

        public static bool GetExceptionHandling() { return Debugger.ThrowOnException; }

        /// <summary>
        /// The user's debug context, which starts member scopes.
        /// </summary>
        public static UserDebug GetMainDebugger() { return Debugger.UserDebugger; }

        /// <summary>
        /// A scope on the user's log: its LastException is the user's last logged exception.
        /// </summary>
        public static object GetCurrentScope() { return GetLogger(); }
    }
}
