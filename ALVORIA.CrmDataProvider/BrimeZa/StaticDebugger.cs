/*
 * Declares the contracts for per-member debug logging: a debugger that records information and
 * errors, raises log-line events and keeps the last exception; a static variant that opens a
 * member scope; and a base for debug data that carries a log buffer, a file counter and a request
 * ID.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.Web;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Query;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    public interface IDebugDataExtensionBase
    {
        int LogFileCounter { get; set; }
        System.Text.StringBuilder DebugMessage { get; }
        Guid LocalRequestID { get; }
    }

    public interface IDebugger
    {
        event Debugger.WriteLogLine OnWriteLogLine;
        event Debugger.WriteLogLineExtension OnWriteLogLineExtension;
        void Information(string msg);
        void Error(Exception ex);
        void Error(string errorMessage);
        void Error(string Information, Exception ex);
        void InnerError(Exception ex);
        void StopMemberDebugging();
        void StopMemberDebugging(string dbgFinallyMsg);
        bool Active { get; }
        Exception LastException { get; set; }
    }

    public interface IStaticDebugger : IDebugger
    {
        /// <summary>
        /// Opens a logging scope for a member; the plugin pairs each scope with a
        /// StopMemberDebugging call in a finally block.
        /// </summary>
        void StartMemberDebugging(string memberName, string additionalMessage);
    }
}
