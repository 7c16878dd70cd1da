/*
 * Records one traced scope, such as a method call, as a series of log lines tied to a UserDebug
 * parent and to one instance ID. DebugMethodStart names the scope and writes its StartBlock line,
 * Error, InnerError and Information add lines, and StopMemberDebugging writes the EndBlock line
 * with the runtime and lowers the parent's indent level. Every line goes through DebugMsg, which
 * sends it to the string events, the object events and a per-identity log file, depending on the
 * global Debugger.Debugtarget flags. The log file registry in Debugger.LogFiles is shared by all
 * tracers and keyed by the parent's Identity, so scopes of the same user append to the same file
 * until it is rotated.
 */
namespace ALVORIA.CrmDataProvider.BrimeZa
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text;

    using ALVORIA.Plugins.NoSandbox.Common;
    using System.Threading;
    using Microsoft.Xrm.Sdk;

    /// <summary>
    /// Each instance is created by UserDebug.StartMemberDebugging, which passes itself as parent
    /// and subscribes its forwarding handlers before the start line is written.
    /// </summary>
    [Serializable]
    public class TaggedDebugger: IStaticDebugger, IDebugger, ___codefort.__n534fb88963f832f3282eb4c5, MemberDebugger
    {
        #region (identic properties & fields of the same isnatnce for all TaggedDebugger instances)

        #endregion

        #region (specific fields of each instance of the TaggedDebugger)

        /// <summary>
        /// Set once by the constructor; ParentTag, LastException, DebugMsg and StopMemberDebugging
        /// all read through it.
        /// </summary>
        private UserDebug parent = null;
        /// <summary>
        /// A fresh GUID for each tracer, written on every line so that lines from one scope can be
        /// grouped even when scopes interleave.
        /// </summary>
        private string instanceID = System.Guid.NewGuid().ToString();
        private DateTime debugStartTS = DateTime.Now;
        /// <summary>
        /// Reset after the start line is written, so the runtime reported by StopMemberDebugging
        /// leaves out the stack walk done in DebugMethodStart.
        /// </summary>
        private DateTime methodStartTS = DateTime.Now;

        /// <summary>
        /// Evaluated as part of construction, so it reports the assembly that called the
        /// constructor; it is stamped on every DebugLine.
        /// </summary>
        internal string callingAssemblyName = Assembly.GetCallingAssembly().FullName;

        #endregion

        #region Events

        /*
         * Version 1.0.1
         *  
         * Change event pattern & implement thread-safe event raising 
         * */
        private Debugger.WriteLogLine OnWriteLogLineEvent;
        /// <summary>
        /// Subscriptions use a compare-and-swap loop instead of a lock, so handlers can be added
        /// from several threads without losing one another.
        /// </summary>
        public event Debugger.WriteLogLine OnWriteLogLine
        {
            add
            {
                Debugger.WriteLogLine originalValue;
                Debugger.WriteLogLine computedValue;

                // Reads the current delegate, builds the combined one and stores it only if the
                // field still holds what was read; if another thread changed it in between, the
                // loop starts over with the new value.
                do
                {
                    originalValue = this.OnWriteLogLineEvent;
                    Debugger.WriteLogLine newValue =
                        (Debugger.WriteLogLine)System.Delegate.Combine(originalValue, value);
                    computedValue = System.Threading.Interlocked.CompareExchange(
                        ref this.OnWriteLogLineEvent, newValue, originalValue);
                } while (computedValue != originalValue);
            }

            // Same retry loop as add; when the last handler is removed, Delegate.Remove returns
            // null and the field becomes null, which DebugMsg checks before raising.
            remove
            {
                Debugger.WriteLogLine originalValue;
                Debugger.WriteLogLine computedValue;
            
                do {
                    originalValue = this.OnWriteLogLineEvent;
                    Debugger.WriteLogLine newValue =
                        (Debugger.WriteLogLine)System.Delegate.Remove(originalValue, value);
                    computedValue = System.Threading.Interlocked.CompareExchange(
                        ref this.OnWriteLogLineEvent, newValue, originalValue);
                } while (computedValue != originalValue);
            }
        }

        /// <summary>
        /// Raised with the line text and the parent's extension data; DebugMsg skips it when there
        /// is no parent.
        /// </summary>
        private Debugger.WriteLogLineExtension OnWriteLogLineExtensionEvent;

        public event Debugger.WriteLogLineExtension OnWriteLogLineExtension
        {
            add
            {
                Debugger.WriteLogLineExtension originalValue;
                Debugger.WriteLogLineExtension computedValue;

                do
                {
                    originalValue = this.OnWriteLogLineExtensionEvent;
                    Debugger.WriteLogLineExtension newValue =
                        (Debugger.WriteLogLineExtension)System.Delegate.Combine(originalValue, value);
                    computedValue = System.Threading.Interlocked.CompareExchange(
                        ref this.OnWriteLogLineExtensionEvent, newValue, originalValue);
                } while (computedValue != originalValue);
            }

            remove
            {
                Debugger.WriteLogLineExtension originalValue;
                Debugger.WriteLogLineExtension computedValue;

                do {
                    originalValue = this.OnWriteLogLineExtensionEvent;
                    Debugger.WriteLogLineExtension newValue =
                        (Debugger.WriteLogLineExtension)System.Delegate.Remove(originalValue, value);
                    computedValue = System.Threading.Interlocked.CompareExchange(
                        ref this.OnWriteLogLineExtensionEvent, newValue, originalValue);
                } while (computedValue != originalValue);
            }
        }

        /// <summary>
        /// Carries the DebugLine object itself instead of its string form; raised only under the
        /// eObjectEvent target.
        /// </summary>
        private Debugger.WriteLogObject OnWriteLogObjectEvent;

        public event Debugger.WriteLogObject OnWriteLogObject
        {
            add
            {
                Debugger.WriteLogObject originalValue;
                Debugger.WriteLogObject computedValue;

                do
                {
                    originalValue = this.OnWriteLogObjectEvent;
                    Debugger.WriteLogObject newValue =
                        (Debugger.WriteLogObject)System.Delegate.Combine(originalValue, value);
                    computedValue = System.Threading.Interlocked.CompareExchange(
                        ref this.OnWriteLogObjectEvent, newValue, originalValue);
                } while (computedValue != originalValue);
            }

            remove
            {
                Debugger.WriteLogObject originalValue;
                Debugger.WriteLogObject computedValue;

                do {
                    originalValue = this.OnWriteLogObjectEvent;
                    Debugger.WriteLogObject newValue =
                        (Debugger.WriteLogObject)System.Delegate.Remove(originalValue, value);
                    computedValue = System.Threading.Interlocked.CompareExchange(
                        ref this.OnWriteLogObjectEvent, newValue, originalValue);
                } while (computedValue != originalValue);
            }
        }

        /// <summary>
        /// Object form with the parent's extension data; like the string extension event, it is
        /// raised only when a parent exists.
        /// </summary>
        private Debugger.WriteLogObjectExtension OnWriteLogObjectExtensionEvent;

        public event Debugger.WriteLogObjectExtension OnWriteLogObjectExtension
        {
            add
            {
                Debugger.WriteLogObjectExtension originalValue;
                Debugger.WriteLogObjectExtension computedValue;

                do
                {
                    originalValue = this.OnWriteLogObjectExtensionEvent;
                    Debugger.WriteLogObjectExtension newValue =
                        (Debugger.WriteLogObjectExtension)System.Delegate.Combine(originalValue, value);
                    computedValue = System.Threading.Interlocked.CompareExchange(
                        ref this.OnWriteLogObjectExtensionEvent, newValue, originalValue);
                } while (computedValue != originalValue);
            }

            remove
            {
                Debugger.WriteLogObjectExtension originalValue;
                Debugger.WriteLogObjectExtension computedValue;

                do {
                    originalValue = this.OnWriteLogObjectExtensionEvent;
                    Debugger.WriteLogObjectExtension newValue =
                        (Debugger.WriteLogObjectExtension)System.Delegate.Remove(originalValue, value);
                    computedValue = System.Threading.Interlocked.CompareExchange(
                        ref this.OnWriteLogObjectExtensionEvent, newValue, originalValue);
                } while (computedValue != originalValue);
            }
        }

        #endregion

        #region constructur
        /// <summary>
        /// inLevel is the parent's indent level before UserDebug raised it, so nested scopes get
        /// one more step of indentation than their caller.
        /// </summary>
        internal TaggedDebugger(UserDebug inParent, int inLevel)
        {
            this.parent = inParent;

            // Two spaces per level, e.g. inLevel 2 gives four spaces; at level 0 the loop does not
            // run and IndentLevel stays null.
            for (int i = 0; i < inLevel; i++)
            {
                this.IndentLevel = this.IndentLevel + "  ";
            }

            // These global collectors are subscribed first, so they receive each object line
            // before the UserDebug handlers that are added after construction.
            this.OnWriteLogObject += new Debugger.WriteLogObject(Debugger.Debugger_OnLogObjectCollectorEvent);
            this.OnWriteLogObjectExtension += new Debugger.WriteLogObjectExtension(Debugger.Debugger_OnLogObjectExtensionCollectorEvent);
        }
        #endregion

        #region (interface public properties)
        /// <summary>
        /// Tag of the owning UserDebug, or null without a parent; passed into every DebugLine.
        /// </summary>
        public object ParentTag
        {
            get
            {
                if (this.parent != null)
                {
                    return this.parent.Tag;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// let you set an indent level for different debug output lines—?
        /// e.g you want to profile one functions in a dedicated level
        /// </summary>
        /// <value>The number of indent level.</value>
        public string IndentLevel { get; private set; }

        /// <summary>
        /// Getting the method header.
        /// </summary>
        public string MethodHeader { get; private set; }

        /// <summary>
        /// Getting the method name.
        /// </summary>
        public string MethodName { get; set; }

        /// <summary>
        /// Last exception occured
        /// </summary>
        public Exception LastException
        {
            // Forwards to the parent, whose getter pops its exception stack, so each read removes
            // the entry it returns.
            get
            {
                return this.parent.LastException;
            }
            // Pushes onto the parent's stack; without a parent the value is dropped.
            set
            {
                if (this.parent != null)
                {
                    this.parent.LastException = value;

                }
            }
        }
        #endregion 

        #region (interface public functions)

        /// <summary>
        /// Writes the start line first and only then takes the start time, so the stack walk is not
        /// counted in the member runtime.
        /// </summary>
        public void StartMemberDebugging(string inOptionalMethodName, string inMessage)
        {
            DebugMethodStart(inOptionalMethodName, inMessage);
            this.methodStartTS = DateTime.Now;
        }

        /// <summary>
        /// Fixes MethodName and MethodHeader for the whole scope; every later line carries this
        /// MethodName.
        /// </summary>
        internal void DebugMethodStart(string inOptionalMethodName, string inMessage)
        {
            // Frame 0 is this method, 1 is TaggedDebugger.StartMemberDebugging and 2 is
            // UserDebug.StartMemberDebugging, so frame 3 is the code that asked for the scope.
            int stackIndex = 3;
            MethodBase m = null;
            StackTrace st = null;
            string dbgHeader = "";

            // The stack is walked when no name is given, or whenever full stack traces are on,
            // even if a name was given; in that case the stack name replaces the given one.
            if (string.IsNullOrEmpty(inOptionalMethodName) || Debugger.FullStackTrace)
            {
                st = new StackTrace();
                stackIndex = 3;
                m = st.GetFrame(stackIndex).GetMethod();

                string stackMethodName = m.Name;
                string attribMethodName = "";

                // A MethodName attribute on the caller takes precedence over its real name; if
                // reading it throws, the real name is kept.
                if (m.GetCustomAttributes(typeof(MethodName), false).Length > 0)
                {
                    try
                    {
                        attribMethodName = attribMethodName + ((MethodName)m.GetCustomAttributes(typeof(MethodName), false)[0]).Name;
                    }
                    catch
                    {
                        //keep the stack methodname
                    }
                }

                // An attribute that yields an empty name is ignored, so the method's own name is
                // used.
                if (!(string.IsNullOrEmpty(attribMethodName)))
                {
                    stackMethodName = attribMethodName;
                }

                this.MethodName = stackMethodName;
                dbgHeader = stackMethodName + " - ";
                this.MethodHeader = dbgHeader;
            }
            else
            {
                this.MethodName = inOptionalMethodName;
                this.MethodHeader = inOptionalMethodName;
            }

            // Adds the chain of callers above the traced method to the header, reading st, which
            // was always filled above when this flag is set.
            if (Debugger.FullStackTrace)
            {
                ParameterInfo[] pInfo = null;
                // Starts one frame above the traced method, at frame 4, so the list begins with
                // its caller.
                stackIndex = stackIndex + 1;
                int evalLimit;
                string logString = "";

                // Caps the walk at StackTraceLogDepth frames or at the end of the stack, e.g.
                // depth 3 with 10 frames reads frames 4 to 6, while with 5 frames it reads only
                // frame 4.
                if ((stackIndex + Debugger.StackTraceLogDepth) > st.FrameCount) 
                {
                    evalLimit = st.FrameCount;
                }
                else
                {
                    evalLimit = stackIndex + Debugger.StackTraceLogDepth;
                }

                // Each frame adds "<=Name (Type1,Type2)", so a header reads like "Save - <=Run
                // (System.String)<=Main ()".
                for (int i = stackIndex; i < evalLimit; i = i + 1)
                {
                    m = st.GetFrame(i).GetMethod();
                    logString = logString + "<=" + m.Name;
                    pInfo = m.GetParameters();
                    logString = logString + " (";
                    foreach (ParameterInfo p in pInfo)
                    {
                        logString = logString + p.ParameterType.ToString() + ",";
                    }
                    // Drops the comma after the last parameter type; a method without parameters
                    // yields " ()".
                    logString = logString.TrimEnd(',') + ")";
                }

                dbgHeader = dbgHeader + logString;
                this.MethodHeader = dbgHeader;
            }

            // The DebugLine is created with the method name and message as its text, but the next
            // line replaces its Message with the header.
            DebugLine dbLine = DebugLine.New(Debugger.eMsgType.StartBlock, this.IndentLevel, this.instanceID, this.MethodName + " " + inMessage, this.callingAssemblyName, this.ParentTag);
            // The header is "Name - " plus any caller list when the stack was walked, and an empty
            // string when a name was given and full stack traces are off.
            dbLine.Message = dbgHeader;
            DebugMsg(dbLine);
        }

        /// <summary>
        /// Writes one exception as a block of lines: a start marker, optional information, the
        /// message, type-specific detail, the stack trace and an end marker; additionalIndent is
        /// applied only to the stack trace line.
        /// </summary>
        private void Error(string inInformation, Exception inException, string additionalIndent)
        {
            string dbgMsg = "";
            dbgMsg = dbgMsg + "StartOfException " + inException.GetType().ToString();
            DebugLine dbLine = DebugLine.New(Debugger.eMsgType.Error, this.IndentLevel, this.instanceID, this.MethodName, this.callingAssemblyName, this.ParentTag);
            dbLine.Message = dbgMsg;
            DebugMsg(dbLine);

            // An empty information string writes no Information line; the public overloads pass ""
            // for it.
            if (inInformation.Length > 0)
            {
                dbgMsg = "Information:" + inInformation;
                dbLine = DebugLine.New(Debugger.eMsgType.Error, this.IndentLevel, this.instanceID, this.MethodName, this.callingAssemblyName, this.ParentTag);
                dbLine.Message = dbgMsg;
                DebugMsg(dbLine);
            }

            dbgMsg = "";
            dbgMsg = dbgMsg + "Message: " + inException.Message;
            dbLine = DebugLine.New(Debugger.eMsgType.Exception, this.IndentLevel, this.instanceID, this.MethodName, this.callingAssemblyName, this.ParentTag);
            dbLine.Message = dbgMsg;
            DebugMsg(dbLine);

            /*
             * we also want to know, what we have in optional detail object of the soap exceptions
             */
            switch (inException.GetType().FullName) 
            {
                // Types are matched by full name and their properties are read through reflection,
                // so only the type and property names must match at run time.
                case "System.Web.Services.Protocols.SoapException":
                    object soapDetail = null;
                    // The SOAP fault's Detail property is read; its OuterXml is logged, or "No
                    // information" when there is no detail.
                    PropertyInfo detailInfo = inException.GetType().GetProperty("Detail", BindingFlags.Instance | BindingFlags.Public);

                    if (detailInfo != null)
                    {
                        soapDetail = detailInfo.GetValue(inException, null);
                    }

                    dbgMsg = "";

                    // OuterXml is read from whatever type the detail object has, so the detail's
                    // raw XML text is what gets logged.
                    if (soapDetail != null)
                    {
                        PropertyInfo outerXml = soapDetail.GetType().GetProperty("OuterXml", BindingFlags.Instance | BindingFlags.Public);
                        dbgMsg = dbgMsg + "Details: " + outerXml.GetValue(soapDetail, null).ToString();
                    }
                    else 
                    {
                        dbgMsg += "Details: No information";
                    }

                    dbLine = DebugLine.New(Debugger.eMsgType.Exception, this.IndentLevel, this.instanceID, this.MethodName, this.callingAssemblyName, this.ParentTag);
                    dbLine.Message = dbgMsg;
                    DebugMsg(dbLine);
                    break;
                // For this type a Reason line is written only if the Reason property exists; the
                // reason text is added to dbgMsg, which still holds the "Message: " text at this
                // point.
                case "Microsoft.Xrm.Sdk.OrganizationServiceFault":
                    PropertyInfo organizationReasonInfo = inException.GetType().GetProperty("Reason", BindingFlags.Instance | BindingFlags.Public);
                    if ((organizationReasonInfo != null))
                    {
                        object faultDetailReason = organizationReasonInfo.GetValue(inException, null);
                        if (faultDetailReason != null)
                        {
                            dbgMsg = dbgMsg + "Reason: " + faultDetailReason.ToString();
                        }

                        dbLine = DebugLine.New(Debugger.eMsgType.Exception, this.IndentLevel, this.instanceID, this.MethodName, this.callingAssemblyName, this.ParentTag);
                        dbLine.Message = dbgMsg;
                        DebugMsg(dbLine);
                    }
                    break;

                default:
                    break;
            }

            // A line of its own with the trace, and on the InnerError path it is indented two
            // spaces further than the other lines of the block.
            dbgMsg = "";
            dbgMsg = dbgMsg + "StackTrace: " + System.Environment.NewLine + inException.StackTrace;
            dbLine = DebugLine.New(Debugger.eMsgType.StackTrace, this.IndentLevel + additionalIndent, this.instanceID, this.MethodName, this.callingAssemblyName, this.ParentTag);
            // CRLF pairs become "#", so the whole trace stays on one log line, e.g. "at A()\r\nat
            // B()" is written as "at A()#at B()".
            dbLine.Message = dbgMsg.Replace("\r\n", "#");
            this.DebugMsg(dbLine);

            dbgMsg = dbgMsg + "EndOfException " + inException.GetType().ToString();
            dbLine = DebugLine.New(Debugger.eMsgType.Error, this.IndentLevel, this.instanceID, this.MethodName, this.callingAssemblyName, this.ParentTag);
            dbLine.Message = dbgMsg;
            DebugMsg(dbLine);
        }

        /// <summary>
        /// The message is wrapped in an exception that is never thrown, so its StackTrace is null
        /// and the stack trace line holds only its label.
        /// </summary>
        public void Error(string errorMessage)
        {
            Error(new Exception(errorMessage));
        }

        public void Error(Exception inException)
        {
            Error("", inException, "");
        }

        public void Error(string inInformation, Exception inException)
        {
            Error(inInformation, inException, "");
        }

        /// <summary>
        /// Same block as Error(Exception), with the stack trace pushed two spaces further in to set
        /// it apart as an inner exception.
        /// </summary>
        public void InnerError(Exception inException)
        {
            Error("", inException, "  ");
        }

        /// <summary>
        /// Writes a single Information line in the scope, tagged with the current MethodName.
        /// </summary>
        public void Information(string inMsg)
        {
            DebugLine dbLine = DebugLine.New(Debugger.eMsgType.Information, this.IndentLevel, this.instanceID, this.MethodName, this.callingAssemblyName, this.ParentTag);
            // Only "\r\n" pairs are turned into "#"; a lone "\n" is kept as is.
            dbLine.Message = inMsg.Replace("\r\n", "#");
            DebugMsg(dbLine);
        }

        /// <summary>
        /// Closes the scope with a line such as "FINISH Save; MemberRuntime in Seconds : 1.25",
        /// measured from the start time taken in StartMemberDebugging.
        /// </summary>
        public void StopMemberDebugging()
        {
            string dbgMsg = "FINISH " + this.MethodName;
            dbgMsg = dbgMsg + "; MemberRuntime in Seconds : " + (DateTime.Now - this.methodStartTS).TotalSeconds.ToString();
            DebugLine dbLine;
            dbLine = DebugLine.New(Debugger.eMsgType.EndBlock, this.IndentLevel, this.instanceID, this.MethodName, this.callingAssemblyName, this.ParentTag);
            dbLine.Message = dbgMsg;
            DebugMsg(dbLine);

            // Undoes the increment made by UserDebug.StartMemberDebugging, so each scope must be
            // stopped exactly once to keep later indentation right; it needs a parent.
            this.parent.UserIndentLevel--;
        }

        /// <summary>
        /// Same as the parameterless stop, but puts the given text in brackets after the name, e.g.
        /// "FINISH Save(ok); ...".
        /// </summary>
        public void StopMemberDebugging(string dbgFinallyMessage)
        {
            string dbgMsg = "FINISH " + this.MethodName + "(" + dbgFinallyMessage + ")";
            dbgMsg = dbgMsg + "; MemberRuntime in Seconds : " + (DateTime.Now - this.methodStartTS).TotalSeconds.ToString();
            DebugLine dbLine;
            dbLine = DebugLine.New(Debugger.eMsgType.EndBlock, this.IndentLevel, this.instanceID, this.MethodName, this.callingAssemblyName, this.ParentTag);
            dbLine.Message = dbgMsg;
            DebugMsg(dbLine);

            this.parent.UserIndentLevel--;
        }

        /// <summary>
        /// Reads the global switch, so it is the same for every tracer and can change while a scope
        /// is open.
        /// </summary>
        public bool Active
        {
            get
            {
                return Debugger.DebuggingIsActive;
            }
        }

        #endregion

        #region (local functions)

        /// <summary>
        /// Sends one line to each enabled target in turn: string events, object events, then the
        /// file; any exception along the way is caught, so logging never throws into the traced
        /// code.
        /// </summary>
        private void DebugMsg(DebugLine inDebugLine)
        {
            try
            {
                string dmsg = inDebugLine.ToString();

                // Debugtarget is a flag set, so several targets can be on at once; each is tested
                // with a bitwise AND.
                if ((Debugger.Debugtarget & Debugger.eDebugTarget.eEvent) == Debugger.eDebugTarget.eEvent)
                {
                    if (this.OnWriteLogLineEvent != null)
                    {
                        // dmsg is passed by ref, so a handler may rewrite the text, and the
                        // rewritten text is what later handlers and the log file receive.
                        this.OnWriteLogLineEvent(ref dmsg);
                    }

                    // Extension events are raised only with a parent, since the extension data
                    // comes from it.
                    if (this.OnWriteLogLineExtensionEvent != null && parent != null)
                    {
                        this.OnWriteLogLineExtensionEvent(ref dmsg, parent.DebugExtensionData);
                    }
                }

                // Object handlers get the DebugLine itself, so rewrites made to dmsg above do not
                // reach them.
                if ((Debugger.Debugtarget & Debugger.eDebugTarget.eObjectEvent) == Debugger.eDebugTarget.eObjectEvent)
                {
                    if (this.OnWriteLogObjectEvent != null)
                    {
                        this.OnWriteLogObjectEvent(inDebugLine);
                    }

                    if (this.OnWriteLogObjectExtensionEvent != null && parent != null) 
                    {
                        this.OnWriteLogObjectExtensionEvent(inDebugLine, parent.DebugExtensionData);
                    }
                }

                // The file is written only under the eFile target, only while debugging or
                // fetching is active, and only when a debug folder is configured.
                if ((Debugger.Debugtarget & Debugger.eDebugTarget.eFile) == Debugger.eDebugTarget.eFile)
                {
                    if (this.Active || Debugger.FetchDebuggingIsActive) 
                    {
                        if (Debugger.DebugFolderLocation != string.Empty)
                        {
                            try
                            {
                                // Starting path built from the configured folder and the parent's
                                // file name, e.g. "debug.log"; the lines below swap it for the
                                // registered per-identity file.
                                string dbgFilename = Path.Combine(Debugger.DebugFolderLocation, this.parent.DebugFileName);
                                // The parent's Identity is the key into the shared log registry,
                                // so every scope of the same UserDebug writes to the same file.
                                string threadID = this.parent.Identity;
                                string logFileName;

                                /*
                                 * Version 1.0.1
                                 * Zip old log files on service restart
                                 */
                                //
                                // zip old logs on first write
                                //
                                if (Debugger.LogFiles.Logs.Count == 0)
                                {
                                    // Runs only while the registry is still empty, that is, before
                                    // the first file is registered; "debug.log" gives the prefix
                                    // "debug_", which matches earlier per-identity files of that
                                    // name.
                                    string zipPattern = new FileInfo(dbgFilename).Name.Replace(".log", "_");
                                    DirectoryInfo dbgToZipDir = new FileInfo(dbgFilename).Directory;

                                    //
                                    // look for old Logfiles in subfolder /log/
                                    //
                                    if (dbgToZipDir.Name.ToLower() != ("log"))
                                    {
                                        // Old files are looked for in a "log" subfolder next to
                                        // the configured file, created if missing, unless the
                                        // configured folder is itself named "log".
                                        dbgToZipDir = new DirectoryInfo(Path.Combine(dbgToZipDir.FullName, "log"));
                                        if (!dbgToZipDir.Exists)
                                        {
                                            dbgToZipDir.Create();
                                        }
                                    }

                                    // GetFiles(string, SearchOption) is looked up by reflection;
                                    // if it is not found, no old files are zipped.
                                    MethodInfo getFilesMethod = dbgToZipDir.GetType()
                                            .GetMethod("GetFiles",
                                                        new[] { 
                                                                typeof(string), 
                                                                typeof(System.IO.SearchOption) });

                                    if (getFilesMethod != null)
                                    {

                                        foreach (FileInfo activeFile in (FileInfo[])getFilesMethod.Invoke(dbgToZipDir, new object[] { "*.log", SearchOption.TopDirectoryOnly }))
                                        {
                                            // A file is deleted only if it has the prefix, does
                                            // not contain the excluded name (compared without
                                            // case) and ZipLogFile reports success; a failed zip
                                            // leaves it in place.
                                            if (!activeFile.Name.ToLower().Contains("WebConnectionControllerInstance".ToLower()) &&
                                                activeFile.Name.StartsWith(zipPattern) &&
                                                Debugger.ZipLogFile(activeFile.FullName)
                                            )
                                            {
                                                File.Delete(activeFile.FullName);
                                            }
                                        }
                                    }
                                }

                                //
                                // create a new logfilename
                                //
                                if (!(Debugger.LogFiles.Logs.ContainsKey(threadID)))
                                {
                                    // First write for this identity: a new file name is made and
                                    // registered with size 0.
                                    logFileName = string.Empty;
                                    // The name is based on the configured file, e.g. "debug.log",
                                    // and is moved into a "log" subfolder unless its folder
                                    // already has that name.
                                    FileInfo fileInfo = new FileInfo(dbgFilename);
                                    
                                    /*
                                     * Version 1.0.1
                                     * Zip old log files on service restart 
                                     */
                                    //
                                    // first write to 'log' subfolder if exists
                                    //
                                    if (fileInfo.Directory.Name.ToLower() != ("log"))
                                    {
                                        // The subfolder is created on demand, so the first write
                                        // succeeds even when only the base folder exists.
                                        DirectoryInfo logSubDir = new DirectoryInfo(Path.Combine(fileInfo.DirectoryName, "log"));

                                        if (!logSubDir.Exists)
                                        {
                                            logSubDir.Create();
                                        }

                                        // ".log" becomes "_<user identity>_<timestamp>.log", e.g.
                                        // "debug_<identity>_yyyyMMdd_HH-mm-ss-fff.log", so each
                                        // registration gets a file of its own.
                                        logFileName = Path.Combine(logSubDir.FullName, fileInfo.Name).Replace(".log", "_" + this.parent.UserIdentity + "_" + DateTime.Now.ToString("yyyyMMdd_HH-mm-ss-fff") + ".log");
                                    }
                                    else
                                    {
                                        logFileName = fileInfo.FullName.Replace(".log", "_" + this.parent.UserIdentity + "_" + DateTime.Now.ToString("yyyyMMdd_HH-mm-ss-fff") + ".log");
                                    }

                                    // From here on, all writes for this identity go to this file
                                    // until it grows past the size limit.
                                    Debugger.LogFiles.Logs.Add(threadID, new LogFileHelper(logFileName, 0));
                                    dbgFilename = logFileName;
                                }
                                else
                                {
                                    //Version 1.0.0.5: old log zipping
                                    if (Debugger.LogFiles.Logs[threadID].LogFileSize > Debugger.MAX_LOGFILE_SIZE) /*max. Filesize 10Mb*/
                                    {
                                        // Rotation: the new name is built in the old file's folder
                                        // from the configured name, and the byte counter is reset
                                        // before the old file is zipped.
                                        FileInfo oldName = new FileInfo(Debugger.LogFiles.Logs[threadID].LogFileName);
                                        FileInfo newName = new FileInfo(dbgFilename);

                                        /*
                                        * Version 1.0.1
                                        * Zip old log files on service restart 
                                        */
                                        string logFilename = Path.Combine(oldName.DirectoryName, newName.Name.Replace(".log", "_" + this.parent.UserIdentity + "_" + DateTime.Now.ToString("yyyyMMdd_HH-mm-ss-fff") + ".log"));
                                        // The registry is switched to the new name before zipping,
                                        // so this write and later ones go to the new file even if
                                        // zipping fails.
                                        Debugger.LogFiles.Logs[threadID].LogFileName = logFilename;
                                        Debugger.LogFiles.Logs[threadID].LogFileSize = 0;

                                        //
                                        // start zipping old log file
                                        //
                                        if (Debugger.ZipLogFile(oldName.FullName))
                                        {
                                            // The old file is deleted only when zipping reports
                                            // success; otherwise it stays on disk.
                                            File.Delete(oldName.FullName);
                                        }
                                    }
                                    // Both branches end with dbgFilename pointing at the
                                    // registered file of this identity.
                                    dbgFilename = Debugger.LogFiles.Logs[threadID].LogFileName;
                                }

                                //
                                // do logging to logfile
                                //
                                {
                                    // The file is opened fresh for each line and closed right
                                    // after, so no handle is held between writes.
                                    FileStream dbgFile = null;
                                    {
                                        // A missing file is created, for instance after rotation
                                        // or on first write; an existing one is appended to.
                                        if (!(File.Exists(dbgFilename)))
                                        {
                                            dbgFile = new FileStream(dbgFilename, FileMode.Create);
                                        }
                                        else
                                        {
                                            dbgFile = new FileStream(dbgFilename, FileMode.Append);
                                        }

                                        Byte[] dbgString;
                                        // Each entry starts with CRLF and three spaces, so entries
                                        // are separated by line breaks rather than ended by them.
                                        dbgString = (new UTF8Encoding(true)).GetBytes("\r\n   " + dmsg);
                                        using (dbgFile)
                                        {
                                            dbgFile.Write(dbgString, 0, dbgString.Length);
                                            dbgFile.Close();
                                        }
                                        // Counts the bytes this process wrote, which the rotation
                                        // check compares against the maximum file size on the next
                                        // write.
                                        Debugger.LogFiles.Logs[threadID].LogFileSize = Debugger.LogFiles.Logs[threadID].LogFileSize + dbgString.Length;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

    }
}
