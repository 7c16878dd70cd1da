using System;
using ALVORIA.CrmDataProvider.BrimeZa;

namespace ALVORIA.CrmDataProvider.MemberDebugging
{
    /// <summary>Is debugging active (the Debugger's switch).</summary>
    public static class MemberDebugEnabled
    {
        public static bool Enabled
        {
            get { return Debugger.DebuggingIsActive; }
        }
    }

    /// <summary>Are exceptions rethrown after they are logged.</summary>
    public static class DefaultExceptionHandling
    {
        public static bool Rethrow
        {
            get { return Debugger.ThrowOnException; }
        }
    }

    /// <summary>
    /// A member's scope in the current user's log, written while debugging is active; closed by
    /// StopMemberDebugging or at the end of its using block.
    /// </summary>
    public class DebuggingData : IDisposable
    {
        private readonly IDebugger scope;
        private bool stopped;

        public DebuggingData(string inMethodName)
        {
            scope = Debugger.UserDebugger.StartMemberDebugging(inMethodName);
        }

        public void Information(string inMessage)
        {
            scope.Information(inMessage);
        }

        public void Error(string inMessage)
        {
            scope.Error(inMessage);
        }

        public void Error(Exception inException)
        {
            scope.Error(inException);
        }

        public void InnerError(Exception inException)
        {
            scope.InnerError(inException);
        }

        public Exception LastException
        {
            get { return scope.LastException; }
            set { scope.LastException = value; }
        }

        public void StopMemberDebugging()
        {
            if (!stopped)
            {
                stopped = true;
                scope.StopMemberDebugging();
            }
        }

        public void StopMemberDebugging(string inMessage)
        {
            if (!stopped)
            {
                stopped = true;
                scope.StopMemberDebugging(inMessage);
            }
        }

        public void Dispose()
        {
            StopMemberDebugging();
        }
    }
}
