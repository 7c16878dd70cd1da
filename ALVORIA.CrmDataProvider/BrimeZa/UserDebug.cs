/*
 * Keeps one debug user's logging state and hands out scope tracers. A UserDebug is built with a
 * log file name and optional extension data, and its identity joins the global Debugger identity
 * to that name. Each StartMemberDebugging overload creates a TaggedDebugger at the current indent
 * level, raises the level, subscribes to the tracer's four write events and starts it. The
 * tracer's writes are then raised again through this object's matching events, with this user's
 * extension data filling in when the tracer passes none.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    [Serializable]
    public class UserDebug
    {
        #region Members

        /// <summary>
        /// The indent depth of this user's scopes.
        /// </summary>
        private int indentLevel;

        /// <summary>
        /// Exceptions recorded through LastException; the newest one is read first.
        /// </summary>
        [NonSerialized]
        private Stack<Exception> exceptionStack;

        private string debugFileLocation;
        private string identity;
        private string identityPrefix;
        private string debugFileName;

        public object Tag { get; set; }

        public IDebugDataExtensionBase DebugExtensionData { get; set; }

        #endregion

        #region Constructors

        internal UserDebug() : this("")
        {
        }

        internal UserDebug(string inLogFileName) : this(inLogFileName, null)
        {
        }

        internal UserDebug(string inLogFileName, IDebugDataExtensionBase inDbgExtData)
        {
            exceptionStack = new Stack<Exception>();
            //  String path
            debugFileLocation = Debugger.DebugFolderLocation;
            identity = new Guid().ToString();
            identityPrefix = "";
            debugFileName = "debug.log";
            DebugExtensionData = null;

            if (!string.IsNullOrEmpty(inLogFileName))
            {
                debugFileName = inLogFileName;
            }
            // A null argument keeps DebugExtensionData null, so the forwarding handlers pass on
            // only what the tracer supplies.
            if (inDbgExtData != null)
            {
                this.DebugExtensionData = inDbgExtData;
            }
            // Built after the name override so it uses the final file name; for example a Debugger
            // identity of "U1" and no name given yield "U1_debug.log", and Identity then puts
            // IdentityPrefix in front.
            identity = Debugger.Identity + "_" + this.DebugFileName;
        }
        /// <summary>
        /// The exception stack is not serialized; a deserialized UserDebug starts with an empty one.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            exceptionStack = new Stack<Exception>();
        }
        #endregion

        #region methods

        /// <summary>
        /// These events are raised with what the tracers created by this user write; each tracer's
        /// own events feed them through the td_ handlers below.
        /// </summary>
        public event Debugger.WriteLogLine OnWriteLogLine;
        public event Debugger.WriteLogLineExtension OnWriteLogLineExtension;
        public event Debugger.WriteLogObject OnWriteLogObject;
        public event Debugger.WriteLogObjectExtension OnWriteLogObjectExtension;

        #region Properties

        public string Identity
        {
            get
            {
                return identityPrefix + identity;
            }
        }

        public string IdentityPrefix
        {
            get { return identityPrefix; }
            set { identityPrefix = value; }
        }

        public string DebugFileName
        {
            get { return debugFileName; }
            set { debugFileName = value; }
        }


        public System.Exception LastException
        {
            get
            {
                // Reading consumes: each get pops the newest exception, so a second read returns
                // the one before it, and null once the stack is empty.
                if (exceptionStack.Count > 0)
                {
                    return exceptionStack.Pop();
                }
                return null;
            }

            set
            {
                // Each set pushes, null included, so assigned values are later read back newest
                // first.
                exceptionStack.Push(value);
            }
        }

        internal int UserIndentLevel
        {
            get
            {
                return indentLevel;
            }
            set
            {
                indentLevel = value;
            }
        }

        public string UserIdentity
        {
            // Returns the shared Debugger identity, not this user's file-based Identity.
            get { return Debugger.Identity; }
        }

        #endregion

        /// <summary>
        /// Starts a scope named after the calling method (its MethodName attribute, else its own
        /// name). It starts the scope itself, as the name is read three frames up the stack.
        /// </summary>
        public TaggedDebugger StartMemberDebugging()
        {
            TaggedDebugger td = new TaggedDebugger(this, this.UserIndentLevel++);
            // Handlers are attached before the tracer starts so any line it writes on starting
            // already reaches this user's events.
            td.OnWriteLogLine += new Debugger.WriteLogLine(td_OnWriteLogLine);
            td.OnWriteLogLineExtension += new Debugger.WriteLogLineExtension(td_OnWriteLogLineExtension);
            td.OnWriteLogObject += new Debugger.WriteLogObject(td_OnWriteLogObject);
            td.OnWriteLogObjectExtension += new Debugger.WriteLogObjectExtension(td_OnWriteLogObjectExtension);
            td.StartMemberDebugging(null, null);
            return td;
        }

        public TaggedDebugger StartMemberDebugging(string inMemberName)
        {
            // Same as the two-argument overload with no message.
            return StartMemberDebugging(inMemberName, null);
        }

        public TaggedDebugger StartMemberDebugging(string inMemberName, string inMessage)
        {
            TaggedDebugger td;
            // The tracer gets the current level and the user's level goes up by one; the tracer's
            // StopMemberDebugging lowers it again.
            td = new TaggedDebugger(this, this.UserIndentLevel++);
            td.OnWriteLogLine += new Debugger.WriteLogLine(td_OnWriteLogLine);
            td.OnWriteLogLineExtension += new Debugger.WriteLogLineExtension(td_OnWriteLogLineExtension);
            td.OnWriteLogObject += new Debugger.WriteLogObject(td_OnWriteLogObject);
            td.OnWriteLogObjectExtension += new Debugger.WriteLogObjectExtension(td_OnWriteLogObjectExtension);
            td.StartMemberDebugging(inMemberName, inMessage);
            return td;
        }

        private void td_OnWriteLogObjectExtension(DebugLine msg, IDebugDataExtensionBase dbgExtensionData)
        {
            
            // The tracer's extension data wins; when it is null this user's DebugExtensionData is
            // passed instead, which may itself be null.
            if (this.OnWriteLogObjectExtension != null)
            {
                this.OnWriteLogObjectExtension(msg, dbgExtensionData != null ? dbgExtensionData : this.DebugExtensionData);
            }
        }

        private void td_OnWriteLogLineExtension(ref string msg, IDebugDataExtensionBase dbgExtensionData)
        {

            // msg is passed by ref, so text changed by this user's subscribers flows back to the
            // tracer that raised the event.
            if (this.OnWriteLogLineExtension != null)
            {
                this.OnWriteLogLineExtension(ref msg, dbgExtensionData != null ? dbgExtensionData : this.DebugExtensionData);
            }
        }

        private void td_OnWriteLogObject(DebugLine msg)
        {
            // With no subscriber the object is dropped here.
            if (this.OnWriteLogObject != null)
            {
                this.OnWriteLogObject(msg);
            }
        }

        private void td_OnWriteLogLine(ref string msg)
        {
            // With no subscriber the line is dropped and msg stays unchanged.
            if (this.OnWriteLogLine != null)
            {
                this.OnWriteLogLine(ref msg);
            }
        }

        #endregion methods
    }
}
