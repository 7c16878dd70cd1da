using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// Debugger writing tagged log entries for a member.
    /// </summary>
    [Serializable]
    public class TaggedDebugger: IMemberDebugger, ILogger
    {
        #region private string _indentLevel = ""

        /// <summary>
        /// The _indent level
        /// </summary>
        private string _indentLevel = "";

        #endregion

        #region private string instanceID = System.Guid.NewGuid().ToString();

        /// <summary>
        /// The instance ID
        /// </summary>
        private string instanceID = System.Guid.NewGuid().ToString();

        #endregion

        #region private DateTime methodStartTS = DateTime.Now;

        /// <summary>
        /// The method start TS
        /// </summary>
        private DateTime methodStartTS = System.DateTime.Now;

        #endregion

        /// <summary>
        /// Captured when the instance is created, so the assembly that constructed the debugger is
        /// the one every entry reports.
        /// </summary>
        internal string callingAssemblyName = System.Reflection.Assembly.GetCallingAssembly().FullName;

        /// <summary>
        /// Occurs when [on write log line].
        /// </summary>
        #region public event WriteLogLine OnWriteLogLine 

        /// <summary>
        /// Occurs when [on write log line].
        /// </summary>
        public event Logger.WriteLogLine OnWriteLogLine
        {
            // Lock-free subscribe: the delegate is combined and swapped in with CompareExchange,
            // and the loop retries if another thread changed the handler list in between. The
            // other three events follow the same pattern.
            add
            {
                Logger.WriteLogLine writeLogLine = this.OnWriteLogLineEvent;
                Logger.WriteLogLine writeLogLine2;
                do
                {
                    writeLogLine2 = writeLogLine;
                    Logger.WriteLogLine value2 = (Logger.WriteLogLine)System.Delegate.Combine(writeLogLine2, value);
                    writeLogLine = System.Threading.Interlocked.CompareExchange<Logger.WriteLogLine>(ref this.OnWriteLogLineEvent, value2, writeLogLine2);
                }
                while (writeLogLine != writeLogLine2);
            }
            remove
            {
                Logger.WriteLogLine writeLogLine = this.OnWriteLogLineEvent;
                Logger.WriteLogLine writeLogLine2;
                do
                {
                    writeLogLine2 = writeLogLine;
                    Logger.WriteLogLine value2 = (Logger.WriteLogLine)System.Delegate.Remove(writeLogLine2, value);
                    writeLogLine = System.Threading.Interlocked.CompareExchange<Logger.WriteLogLine>(ref this.OnWriteLogLineEvent, value2, writeLogLine2);
                }
                while (writeLogLine != writeLogLine2);
            }
        }

        #endregion

        /// <summary>
        /// Occurs when [on write log line extension].
        /// </summary>
        #region public event WriteLogLineExtension OnWriteLogLineExtension 

        /// <summary>
        /// Occurs when [on write log line extension].
        /// </summary>
        public event Logger.WriteLogLineExtension OnWriteLogLineExtension
        {
            add
            {
                Logger.WriteLogLineExtension writeLogLineExtension = this.OnWriteLogLineExtensionEvent;
                Logger.WriteLogLineExtension writeLogLineExtension2;
                do
                {
                    writeLogLineExtension2 = writeLogLineExtension;
                    Logger.WriteLogLineExtension value2 = (Logger.WriteLogLineExtension)System.Delegate.Combine(writeLogLineExtension2, value);
                    writeLogLineExtension = System.Threading.Interlocked.CompareExchange<Logger.WriteLogLineExtension>(ref this.OnWriteLogLineExtensionEvent, value2, writeLogLineExtension2);
                }
                while (writeLogLineExtension != writeLogLineExtension2);
            }
            remove
            {
                Logger.WriteLogLineExtension writeLogLineExtension = this.OnWriteLogLineExtensionEvent;
                Logger.WriteLogLineExtension writeLogLineExtension2;
                do
                {
                    writeLogLineExtension2 = writeLogLineExtension;
                    Logger.WriteLogLineExtension value2 = (Logger.WriteLogLineExtension)System.Delegate.Remove(writeLogLineExtension2, value);
                    writeLogLineExtension = System.Threading.Interlocked.CompareExchange<Logger.WriteLogLineExtension>(ref this.OnWriteLogLineExtensionEvent, value2, writeLogLineExtension2);
                }
                while (writeLogLineExtension != writeLogLineExtension2);
            }
        }

        #endregion

        /// <summary>
        /// Occurs when [on write log object].
        /// </summary>
        #region public event WriteLogObject OnWriteLogObject 

        /// <summary>
        /// Occurs when [on write log object].
        /// </summary>
        public event Logger.WriteLogObject OnWriteLogObject
        {
            add
            {
                Logger.WriteLogObject writeLogObject = this.OnWriteLogObjectEvent;
                Logger.WriteLogObject writeLogObject2;
                do
                {
                    writeLogObject2 = writeLogObject;
                    Logger.WriteLogObject value2 = (Logger.WriteLogObject)System.Delegate.Combine(writeLogObject2, value);
                    writeLogObject = System.Threading.Interlocked.CompareExchange<Logger.WriteLogObject>(ref this.OnWriteLogObjectEvent, value2, writeLogObject2);
                }
                while (writeLogObject != writeLogObject2);
            }
            remove
            {
                Logger.WriteLogObject writeLogObject = this.OnWriteLogObjectEvent;
                Logger.WriteLogObject writeLogObject2;
                do
                {
                    writeLogObject2 = writeLogObject;
                    Logger.WriteLogObject value2 = (Logger.WriteLogObject)System.Delegate.Remove(writeLogObject2, value);
                    writeLogObject = System.Threading.Interlocked.CompareExchange<Logger.WriteLogObject>(ref this.OnWriteLogObjectEvent, value2, writeLogObject2);
                }
                while (writeLogObject != writeLogObject2);
            }
        }

        #endregion

        /// <summary>
        /// Occurs when [on write log object extension].
        /// </summary>
        #region public event WriteLogObjectExtension OnWriteLogObjectExtension 

        /// <summary>
        /// Occurs when [on write log object extension].
        /// </summary>
        public event Logger.WriteLogObjectExtension OnWriteLogObjectExtension
        {
            add
            {
                Logger.WriteLogObjectExtension writeLogObjectExtension = this.OnWriteLogObjectExtensionEvent;
                Logger.WriteLogObjectExtension writeLogObjectExtension2;
                do
                {
                    writeLogObjectExtension2 = writeLogObjectExtension;
                    Logger.WriteLogObjectExtension value2 = (Logger.WriteLogObjectExtension)System.Delegate.Combine(writeLogObjectExtension2, value);
                    writeLogObjectExtension = System.Threading.Interlocked.CompareExchange<Logger.WriteLogObjectExtension>(ref this.OnWriteLogObjectExtensionEvent, value2, writeLogObjectExtension2);
                }
                while (writeLogObjectExtension != writeLogObjectExtension2);
            }
            remove
            {
                Logger.WriteLogObjectExtension writeLogObjectExtension = this.OnWriteLogObjectExtensionEvent;
                Logger.WriteLogObjectExtension writeLogObjectExtension2;
                do
                {
                    writeLogObjectExtension2 = writeLogObjectExtension;
                    Logger.WriteLogObjectExtension value2 = (Logger.WriteLogObjectExtension)System.Delegate.Remove(writeLogObjectExtension2, value);
                    writeLogObjectExtension = System.Threading.Interlocked.CompareExchange<Logger.WriteLogObjectExtension>(ref this.OnWriteLogObjectExtensionEvent, value2, writeLogObjectExtension2);
                }
                while (writeLogObjectExtension != writeLogObjectExtension2);
            }
        }

        #endregion

        #region private delegate WriteLogLine OnWriteLogLineEvent

        /// <summary>
        /// The line event handlers
        /// </summary>
        private Logger.WriteLogLine OnWriteLogLineEvent;

        #endregion

        #region private delegate WriteLogLineExtension OnWriteLogLineExtensionEvent

        /// <summary>
        /// The line extension event handlers
        /// </summary>
        private Logger.WriteLogLineExtension OnWriteLogLineExtensionEvent;

        #endregion

        #region private delegate WriteLogObject OnWriteLogObjectEvent

        /// <summary>
        /// The object event handlers
        /// </summary>
        private Logger.WriteLogObject OnWriteLogObjectEvent;

        #endregion

        #region private delegate WriteLogObjectExtension OnWriteLogObjectExtensionEvent

        /// <summary>
        /// The object extension event handlers
        /// </summary>
        private Logger.WriteLogObjectExtension OnWriteLogObjectExtensionEvent;

        #endregion

        /// <summary>
        /// 	Indicates whether object want to debug
        /// </summary>
        /// <value><c>true</c> if Debug; otherwise, <c>false</c> . Reads the Debug settings from session</value>
        public bool Active
        {
            // Reads the static switch in Logger, so all instances share it.
            get
            {
                return Logger.DebuggingIsActive;
            }
        }

        //NOTE: no stack for child member cause class could be used from different assemblies and different threads!
        /// <summary>
        /// Gets the parent tag.
        /// </summary>
        /// <value>The parent tag.</value>
        public object ParentTag
        {
            get
            {
                if (parent != null)
                {
                    return parent.Tag;
                }
                return null;
            }
        }

        /// <summary>
        /// Indemt the specified message by the desired indentation of a method.
        /// </summary>
        /// <value>The indent level.</value>
        public string IndentLevel
        {
            get
            {
                return this._indentLevel;
            }
            // The setter ignores its value and always resets the level to an empty string.
            private set
            {
                this._indentLevel = "";
            }
        }

        /// <summary>
        /// Gets the method header.
        /// </summary>
        /// <value>The method header.</value>
        public string MethodHeader { get; private set; }

        /// <summary>
        /// Gets or sets the name of the method.
        /// </summary>
        /// <value>The name of the method.</value>
        public string MethodName { get; set; }



        /// <summary>
        /// Get the last known instance of an exception
        /// </summary>
        public System.Exception LastException
        {
            // Throws NullReferenceException when there is no parent, unlike the setter, which
            // checks for null.
            get
            {
                return this.parent.LastException;
            }
            set
            {
                if (parent != null)
                {
                    parent.LastException = value;
                }
            }
        }

        /// <summary>
        /// reference to the top level instance of UserDebug
        /// </summary>
        [NonSerialized]
        private UserDebug parent = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaggedDebugger"/> class.
        /// </summary>
        /// <param name="inParent">The in parent.</param>
        /// <param name="inLevel">The in level.</param>
        /// <param name="hookDefaultEvents">if set to <c>true</c> establish native event listeners to local DebugLine and LocalDebugLine methods</param>
        internal TaggedDebugger(UserDebug inParent, int inLevel, bool hookDefaultEvents = true)
        {
            // Each instance subscribes to Logger's two collector handlers by default. Pass false to get a
            // debugger that only raises events to handlers added explicitly.
            this.parent = inParent;
            if (hookDefaultEvents)
            {
                OnWriteLogObject += Logger.Logger_OnLogObjectCollectorEvent;
                OnWriteLogObjectExtension += Logger.Logger_OnLogObjectExtensionCollectorEvent;
            }
        }

        /// <summary>
        /// Starts the member debugging.
        /// </summary>
        /// <param name="inOptionalMethodName">Name of the in optional method.</param>
        /// <param name="inMessage">The in message.</param>
        public void StartMemberDebugging(string inOptionalMethodName, string inMessage)
        {
            // The start time is taken after the start entry is written, so the time spent writing
            // that entry is not counted in the runtime reported at stop.
            DebugMethodStart(inOptionalMethodName, inMessage);
            this.methodStartTS = System.DateTime.Now;
        }

        /// <summary>
        /// Ts the debug method start.
        /// </summary>
        /// <param name="inOptionalMethodName">Name of the in optional method.</param>
        /// <param name="inMessage">The in message.</param>
        internal void DebugMethodStart(string inOptionalMethodName, string inMessage)
        {
            // Frame 3 is assumed to be the method being logged, counting down from this method
            // through StartMemberDebugging and its caller. Adding or removing a wrapper layer
            // shifts the result to the wrong frame.
            int i = 3;

            System.Reflection.MethodBase methodInformation = null;
            System.Diagnostics.StackTrace stackTrace = null;


            string msg = "";
            // With the stack option on (FullStackTrace), the stack is walked even when a method name is
            // given, because the caller chain below needs stackTrace.
            if (string.IsNullOrEmpty(inOptionalMethodName) || Logger.FullStackTrace)
            {
                stackTrace = new System.Diagnostics.StackTrace();

                i = 3;
                methodInformation = stackTrace.GetFrame(i).GetMethod();
                string methodName = methodInformation.Name;
                string mn = "";
                object[] MethodNameList = methodInformation.GetCustomAttributes(typeof(MethodName), false);
                if (MethodNameList.Length > 0)
                {
                    try
                    {
                        mn += ((MethodName)MethodNameList[0]).Name;
                    }
                    catch
                    {
                    }
                }
                // A MethodName attribute on the logged method takes precedence over its reflected
                // name.
                if (!String.IsNullOrEmpty(mn))
                {
                    methodName = mn;
                }

              
                
                MethodName = methodName;
                msg = methodName + " - ";
                this.MethodHeader = msg;
            }
            else
            {
                this.MethodName = inOptionalMethodName;
                this.MethodHeader = inOptionalMethodName;
            }

            if (Logger.FullStackTrace)
            {
                i++;
                // Logs up to StackTraceLogDepth frames above the logged method, clipped to the frames that exist.
                // For example, i = 4 and StackTraceLogDepth = 2 give frames 4 and 5.
                int stacksToLog = i + Logger.StackTraceLogDepth > stackTrace.FrameCount ? stackTrace.FrameCount : i + Logger.StackTraceLogDepth;
                string stackinfo = "";
                System.Reflection.ParameterInfo[] parameterInfo = null;
                for (int pos = i; pos < stacksToLog; pos++)
                {
                    methodInformation = stackTrace.GetFrame(pos).GetMethod();
                    stackinfo += "<=" + methodInformation.Name;
                    parameterInfo = methodInformation.GetParameters();
                    stackinfo += " (";

                    foreach (System.Reflection.ParameterInfo name in parameterInfo)
                    {
                        stackinfo += name.ParameterType.ToString() + ",";
                    }
                    // Removes the trailing comma, so a parameterless method renders as "()".
                    stackinfo = stackinfo.TrimEnd(',') + ")";
                }

                msg += stackinfo;
                this.MethodHeader = msg;
            }

            LogEntry debugLine = LogEntry.New(Logger.eMsgType.StartBlock, this.IndentLevel, instanceID, this.MethodName + " " + inMessage, callingAssemblyName, this.ParentTag);
            // Overwrites the text passed to New, so inMessage never appears in the Message column
            // of the start entry.
            debugLine.Message = msg;
            this.DebugMsg(debugLine);
        }

        /// <summary>
        /// Writes the exception to the log
        /// </summary>
        /// <param name="inInformation">The in information.</param>
        /// <param name="inException">The in exception.</param>
        /// <param name="additionalIndent">The additional indent.</param>
        private void Error(string inInformation, System.Exception inException, string additionalIndent)
        {
            // Writes several entries in a fixed order: type, optional information, message, fault
            // details, stack trace, and end. The start and end entries bracket the exception in
            // the log.
            string msg = "";
            msg += "StartOfException " + inException.GetType().ToString();

            LogEntry debugLine = LogEntry.New(Logger.eMsgType.Error, this.IndentLevel, instanceID, this.MethodName, callingAssemblyName, this.ParentTag);
            debugLine.Message = msg;
            this.DebugMsg(debugLine);

            // inInformation must not be null; the public overloads pass "".
            if (inInformation.Length > 0)
            {
                msg = "Information:" + inInformation;
                debugLine = LogEntry.New(Logger.eMsgType.Error, this.IndentLevel, instanceID, this.MethodName, callingAssemblyName, this.ParentTag);
                debugLine.Message = msg;
                this.DebugMsg(debugLine);
            }

            msg = "";
            msg += "Message: " + inException.Message;
            debugLine = LogEntry.New(Logger.eMsgType.Exception, this.IndentLevel, instanceID, this.MethodName, callingAssemblyName, this.ParentTag);
            debugLine.Message = msg;
            this.DebugMsg(debugLine);

            // Matched by type name and read through reflection, so neither the web services
            // library nor the Xrm SDK has to be referenced.
            switch (inException.GetType().FullName)
            {
                case "System.Web.Services.Protocols.SoapException":
                    PropertyInfo pi = inException.GetType().GetProperty("Detail", BindingFlags.Instance | BindingFlags.Public);
                    object typed = null;
                    if (pi != null)
                    {
                        typed = pi.GetValue(inException, null);
                    }

                    msg = "";
                    if (typed != null)
                    {
                        pi = typed.GetType().GetProperty("OuterXml", BindingFlags.Instance | BindingFlags.Public);
                        // Assumes the detail object exposes OuterXml; if it does not, the
                        // resulting exception propagates to the caller.
                        msg += "Details: " + pi.GetValue(typed, null).ToString();
                    }
                    else
                    {
                        msg += "Details: No information";
                    }
                    debugLine = LogEntry.New(Logger.eMsgType.Exception, this.IndentLevel, instanceID, this.MethodName, callingAssemblyName, this.ParentTag);
                    debugLine.Message = msg;
                    this.DebugMsg(debugLine);
                    break;
                case "Microsoft.Xrm.Sdk.OrganizationServiceFault":

                    pi = inException.GetType().GetProperty("Reason", BindingFlags.Instance | BindingFlags.Public);
                    if (pi != null)
                    {
                        object reason = pi.GetValue(inException, null);
                        if (reason != null)
                        {
                            msg += "Reason: " + reason.ToString();
                        }
                        debugLine = LogEntry.New(Logger.eMsgType.Exception, this.IndentLevel, instanceID, this.MethodName, callingAssemblyName, this.ParentTag);
                        debugLine.Message = msg;
                        this.DebugMsg(debugLine);
                    }
                    break;
                default:
                    break;
            }

            msg = "";
            msg += "StackTrace: " + Environment.NewLine + inException.StackTrace;
            debugLine = LogEntry.New(Logger.eMsgType.StackTrace, this.IndentLevel + additionalIndent, instanceID, this.MethodName, callingAssemblyName, this.ParentTag);
            // Line breaks are replaced with "#" so that the stack trace stays on a single log
            // line.
            debugLine.Message = msg.Replace("\r\n", "#");
            this.DebugMsg(debugLine);

            // Appended to the text of the stack trace entry, so the end entry carries the whole
            // trace followed by the marker.
            msg += "EndOfException " + inException.GetType().ToString();
            debugLine = LogEntry.New(Logger.eMsgType.Error, this.IndentLevel, instanceID, this.MethodName, callingAssemblyName, this.ParentTag);
            debugLine.Message = msg;
            this.DebugMsg(debugLine);
        }


        /// <summary>
        /// Adds exception to the file
        /// </summary>
        /// <param name="errorMessage">Error message</param>
        public void Error(string errorMessage)
        {
            this.Error(new System.Exception(errorMessage));
        }

        /// <summary>
        /// Adds exception to the file
        /// </summary>
        /// <param name="inException">Exception</param>
        public void Error(System.Exception inException)
        {
            this.Error("", inException, "");
        }

        /// <summary>
        /// Adds exception to the file
        /// </summary>
        /// <param name="inInformation">Debug information</param>
        /// <param name="inException">Exception</param>
        public void Error(string inInformation, System.Exception inException)
        {
            this.Error(inInformation, inException, "");
        }



        /// <summary>
        /// Writes the exception to the log
        /// </summary>
        /// <param name="inException">The in exception.</param>
        public void InnerError(System.Exception inException)
        {
            // Same output as Error, except that the stack trace entry is indented by two more
            // spaces.
            this.Error("", inException, "  ");
        }

        /// <summary>
        /// Writes the provided message to the configured log location 
        /// </summary>
        /// <param name="inMsg">The in MSG.</param>
        public void Write(LogEntry inMsg)
        {
            this.DebugMsg(inMsg);
        }

        /// <summary>
        /// Adds information to the file
        /// </summary>
        /// <param name="inMsg">The message to be logged</param>
        public void Information(string inMsg)
        {
            LogEntry debugLine = LogEntry.New(Logger.eMsgType.Information, this.IndentLevel, instanceID, this.MethodName, callingAssemblyName, this.ParentTag);
            // inMsg must not be null.
            debugLine.Message = inMsg.Replace("\r\n", "#");
            this.DebugMsg(debugLine); 
        }

        /// <summary>
        /// Stops the member debugging.
        /// </summary>
        public void StopMemberDebugging()
        {
            string msg = "FINISH " + this.MethodName;
            msg += "; MemberRuntime in Seconds : " + (DateTime.Now - this.methodStartTS).TotalSeconds.ToString();
            LogEntry debugLine = LogEntry.New(Logger.eMsgType.EndBlock, this.IndentLevel, instanceID, this.MethodName, callingAssemblyName, this.ParentTag);
            debugLine.Message = msg;
            this.DebugMsg(debugLine);
            // Every stop lowers the parent's shared indent level, so each start must be paired
            // with exactly one stop. A null parent throws here.
            this.parent.UserIndentLevel--;
        }

        /// <summary>
        /// Stops the member debugging.
        /// </summary>
        /// <param name="dbgFinallyMessage">Can be used for finally messages to trace watchdog values e.g.</param>
        public void StopMemberDebugging(string dbgFinallyMessage)
        {
            string msg = "FINISH " + this.MethodName + "(" + dbgFinallyMessage + ")";
            msg += "; MemberRuntime in Seconds : " + (DateTime.Now - this.methodStartTS).TotalSeconds.ToString();
            LogEntry debugLine = LogEntry.New(Logger.eMsgType.EndBlock, this.IndentLevel, instanceID, this.MethodName, callingAssemblyName, this.ParentTag);
            debugLine.Message = msg;
            this.DebugMsg(debugLine);
            this.parent.UserIndentLevel--;
        }

        /// <summary>
        /// Debug Message
        /// </summary>
        /// <param name="inDebugLine">The debug line.</param>
        private void DebugMsg(LogEntry inDebugLine)
        {
            // Dispatches to events and then to the file, according to the targets set in Debugtarget.
            // Every exception is swallowed, including failures from subscribed handlers, so
            // logging never breaks the caller.
            try
            {
                // The text is built before LegacyColumnInvokes is set, so string handlers and the
                // file receive the value set in New, while object handlers receive the updated
                // entry.
                string msg = inDebugLine.ToString();

                if (parent.DebugExtensionData != null)
                {
                    inDebugLine.LegacyColumnInvokes = this.parent.DebugExtensionData.SessionId.ToString();
                }
                else if (this.ParentTag != null)
                {
                    inDebugLine.LegacyColumnInvokes = this.ParentTag.ToString();
                }

                if ((Logger.eDebugTarget.eEvent & Logger.Debugtarget) == Logger.eDebugTarget.eEvent)
                {
                    if (OnWriteLogLineEvent != null)
                    {
                        OnWriteLogLineEvent.Invoke(ref msg);
                    }
                    if (OnWriteLogLineExtensionEvent != null && parent != null)
                    {
                        OnWriteLogLineExtensionEvent.Invoke(ref msg, parent.DebugExtensionData);
                    }
                }

                if ((Logger.eDebugTarget.eObjectEvent & Logger.Debugtarget) == Logger.eDebugTarget.eObjectEvent)
                {
                    if (OnWriteLogObjectEvent != null)
                    {
                        OnWriteLogObjectEvent.Invoke(inDebugLine);
                    }
                    if (OnWriteLogObjectExtensionEvent != null && parent != null)
                    {
                        OnWriteLogObjectExtensionEvent.Invoke(inDebugLine, parent.DebugExtensionData);
                    }
                }

                if ((Logger.eDebugTarget.eFile & Logger.Debugtarget) != Logger.eDebugTarget.eFile)
                {
                    return;
                }

                // The file is only written when debugging is active or the FetchDebuggingIsActive override is set;
                // events above are raised regardless.
                if (!this.Active && Logger.FetchDebuggingIsActive == false)
                {
                    return;
                }

                // An empty folder setting disables file output unless falling back to the temp
                // folder is allowed, in which case that fallback is stored for later calls.
                if (Logger.DebugFolderLocation == string.Empty)
                {
                    if (Logger.useTempDirectory == false)
                    {
                        return;
                    }
                    Logger.DebugFolderLocation = System.IO.Path.GetTempPath();
                }

                try
                {
                    string path = System.IO.Path.Combine(Logger.DebugFolderLocation, this.parent.DebugFileName);
                    string identity = parent.Identity;

                    // Only runs while no writer is registered, normally the first write in the
                    // process. It deletes older *.log files with this prefix, except files whose
                    // name contains "WebConnectionControllerInstance", and only those that ZipLogFile
                    // accepts.
                    if (Logger.LogFiles.Logs.Count == 0)
                    {
                        string filePrefix = new FileInfo(path).Name.Replace(".log", "_");
                        DirectoryInfo logDirectory = new FileInfo(path).Directory;
                        // Files always go into a "log" subfolder, unless the configured folder is
                        // already named "log".
                        if (logDirectory.Name.ToLower() != "log")
                        {
                            logDirectory = new DirectoryInfo(Path.Combine(logDirectory.FullName, "log"));
                            if (!logDirectory.Exists)
                            {
                                logDirectory.Create();
                            }
                        }

                        MethodInfo getFiles = logDirectory.GetType().GetMethod("GetFiles", new Type[] { typeof(string), typeof(SearchOption) });
                        if (getFiles != null)
                        {
                            foreach (FileInfo oldFile in (FileInfo[])getFiles.Invoke(logDirectory, new object[] { "*.log", SearchOption.TopDirectoryOnly }))
                            {
                                if (!oldFile.Name.ToLower().Contains("WebConnectionControllerInstance".ToLower()) && oldFile.Name.StartsWith(filePrefix) && Logger.ZipLogFile(oldFile.FullName))
                                {
                                    File.Delete(oldFile.FullName);
                                }
                            }
                        }
                    }

                    // The first write for an identity starts a new file stamped with the user and
                    // the time down to milliseconds, for example
                    // name_user_20240101_12-00-00-000.log.
                    if (!Logger.LogFiles.Logs.ContainsKey(identity))
                    {
                        // NEW: Enforce New File for each new session when the entry in the dict is created!

                        string file2 = String.Empty;
                        FileInfo file = new FileInfo(path);

                        if (file.Directory.Name.ToLower() != "log")
                        {
                            DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(file.DirectoryName, "log"));
                            if (!dirInfo.Exists)
                            {
                                dirInfo.Create();
                            }

                            file2 = Path.Combine(dirInfo.FullName, file.Name);
                        }
                        else
                        {
                            file2 = file.FullName;
                        }

                        string newfile = file2;
                        {
                            newfile = newfile.Replace(
                                ".log",
                                "" + "_" +
                                parent.UserIdentity + "_" +
                                DateTime.Now.ToString("yyyyMMdd_HH-mm-ss-fff")
                                + ".log");
                        }

                        Logger.LogFiles.Logs.Add(identity, new LogFileInfo(newfile, 0));
                        path = newfile;
                    }
                    else if (Logger.LogFiles.Logs[identity].LogFileSize > Logger.MaxLogFileSize)
                    {
                        FileInfo fileold = new FileInfo(Logger.LogFiles.Logs[identity].LogFileName);
                        FileInfo filenew = new FileInfo(path);

                        string newFileName = "";

                        newFileName = Path.Combine(fileold.DirectoryName, (filenew.Name.Replace(
                            ".log",
                            "" + "_" +
                            parent.UserIdentity + "_" +
                            DateTime.Now.ToString("yyyyMMdd_HH-mm-ss-fff")
                            + ".log")));
                        Logger.LogFiles.Logs[identity].LogFileName = newFileName;
                        Logger.LogFiles.Logs[identity].LogFileSize = 0;

                        // The name passed to ZipLogFile is the old path with a timestamp added, not the
                        // old file itself.
                        if (Logger.ZipLogFile(fileold.FullName.Replace(".log", DateTime.Now.ToString("yyyyMMdd_HH-mm-ss-fff") + ".log")))
                        {
                            File.Delete(fileold.FullName);
                        }

                        //New Log File
                        path = Logger.LogFiles.Logs[identity].LogFileName;
                    }
                    else
                    {
                        path = Logger.LogFiles.Logs[identity].LogFileName;
                    }

                    FileStream stream = null;

                    // Create for a new file and Append for an existing one; each entry opens and
                    // closes the file again, also where the write fails.
                    if (!File.Exists(path))
                    {
                        //neue Datei im neuen Pfad!!!
                        stream = new FileStream(path, FileMode.Create);
                    }
                    else
                    {
                        stream = new FileStream(path, System.IO.FileMode.Append);
                    }

                    // UTF8Encoding(true) only affects GetPreamble, so these bytes carry no BOM.
                    // Every entry starts on a new line with three spaces of indent.
                    byte[] messageBuffer = new UTF8Encoding(true).GetBytes("\r\n" + "   " + msg);

                    using (stream)
                    {
                        stream.Write(messageBuffer, 0, messageBuffer.Length);
                        stream.Close();
                    }
                    // Counts encoded bytes rather than characters, so the rollover check against
                    // MaxLogFileSize matches the file size.
                    Logger.LogFiles.Logs[identity].LogFileSize += messageBuffer.Length;
                }
                catch (System.Exception)
                {
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
