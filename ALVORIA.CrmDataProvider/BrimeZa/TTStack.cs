namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// The temp-trace names of the directory security service, forwarding to the Debugger.
    /// </summary>
    public static class TTStack
    {
        /// <summary>Is debugging active.</summary>
        public static bool __TTActive
        {
            get { return Debugger.DebuggingIsActive; }
        }

        /// <summary>The debug context of the current user.</summary>
        public static UserDebug Instance
        {
            get { return Debugger.UserDebugger; }
        }

        /// <summary>Are exceptions rethrown after they are logged.</summary>
        public static bool CanThrow()
        {
            return Debugger.ThrowOnException;
        }
    }
}
