#pragma warning disable 1591

using System;

/// <summary>
/// Interface that other's can use to implement custom debuggers. 
/// </summary>
public interface ILogger
{
	event Logger.WriteLogLine OnWriteLogLine;
	event Logger.WriteLogLineExtension OnWriteLogLineExtension;

	void Information(string msg);
	void Error(Exception ex);
	void Error(string errorMessage);
	void Error(string Information, Exception ex);
	void Write(LogEntry msg);
	void InnerError(Exception ex);

	void StopMemberDebugging();
	void StopMemberDebugging(string dbgFinallyMsg);
	bool Active { get; }
	Exception LastException { get; set; }
}

public interface IMemberDebugger : ILogger
{
	/// <summary>
	/// Only this derived interface can start member debugging.
	/// </summary>
	void StartMemberDebugging(string memberName, string additionalMessage);
}

public interface IDebugContext
{
	int Depth { get; set; }
	System.Text.StringBuilder Buffer { get; }
	Guid SessionId { get; }
}

#pragma warning restore 1591
