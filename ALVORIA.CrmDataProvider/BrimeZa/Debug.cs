using ALVORIA.CrmDataProvider.MemberDebugging;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// The Document Summary's names for the logging: Debug.Member.Start(name) opens a member's
    /// scope while debugging is active (else null), Debug.ExceptionHandling tells whether
    /// exceptions are rethrown after they are logged.
    /// </summary>
    public class Debug
    {
        public static readonly Debug Member = new Debug();

        public static bool ExceptionHandling
        {
            get { return Debugger.ThrowOnException; }
        }

        public DebugFunction Start(string inMethodName)
        {
            return Debugger.DebuggingIsActive ? new DebugFunction(inMethodName) : null;
        }
    }

    /// <summary>
    /// A member's scope in the user's log, closed at the end of its using block.
    /// </summary>
    public class DebugFunction : DebuggingData
    {
        public DebugFunction(string inMethodName) : base(inMethodName)
        {
        }
    }
}
