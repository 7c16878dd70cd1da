/*
 * Defines a record of a log file's name and size and a registry that starts with an empty
 * string-keyed dictionary of them.
 */
using System.Collections.Generic;

internal sealed class LogFileInfo
{
	/// <summary>
	/// Log File name
	/// </summary>
	private string _logFileName;
	private int _logFileSize;
	/// <summary>
	/// Both values are stored privately and nothing reads them back.
	/// </summary>
	public LogFileInfo(string logFileName, int logFileSize)
	{
		this._logFileName = logFileName;
		this._logFileSize = logFileSize;
	}
}
internal sealed class LogFileRegistry
{
	private Dictionary<string, LogFileInfo> logs;
	public LogFileRegistry()
	{
		logs = new Dictionary<string, LogFileInfo>();
	}
}
