namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// The scope of a member being debugged, under the name the web app and the licence manager
    /// give it (TaggedDebugger implements it).
    /// </summary>
    public interface MemberDebugger : IDebugger
    {
    }

    /// <summary>
    /// The web app's names for the Debugger's switches and its user log.
    /// </summary>
    public static partial class Debugger
    {
        /// <summary>The debug context of the current user.</summary>
        public static UserDebug Instance()
        {
            return UserDebugger;
        }

        /// <summary>Is debugging active.</summary>
        public static bool ShouldBreakInThisProject()
        {
            return DebuggingIsActive;
        }

        /// <summary>Are exceptions rethrown after they are logged.</summary>
        public static bool ShouldRethrowExceptions()
        {
            return ThrowOnException;
        }
    }
}
