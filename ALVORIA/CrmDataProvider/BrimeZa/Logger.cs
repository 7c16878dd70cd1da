using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Security.Principal;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    public static partial class Logger
    {
         /// <summary>
         /// Upper bound in bytes for one log file; 10 * 1024 * 1024 = 10,485,760. A writer whose
         /// running byte count exceeds this rolls over to a fresh file on its next write.
         /// </summary>
         internal const int MaxLogFileSize = 10 * 1024 * 1024;

        /// <summary>
        /// The delegate invoked for event type.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        public delegate void WriteLogLine(ref string msg);

        /// <summary>
        /// The delegate invoked for event type.
        /// </summary>
        /// <param name="msg">The log message.</param>
        /// <param name="dbgExtensionData">Additional log message attributes.</param>
        public delegate void WriteLogLineExtension(ref string msg, IDebugContext dbgExtensionData);

        /// <summary>
        /// The delegate invoked for event type.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        public delegate void WriteLogObject(LogEntry msg);

        /// <summary>
        /// The delegate invoked for event type.
        /// </summary>
        /// <param name="msg">The log message.</param>
        /// <param name="dbgExtensionData">Additional log message attributes.</param>
        public delegate void WriteLogObjectExtension(LogEntry msg, IDebugContext dbgExtensionData);

        /// <summary>
        /// Debug message type events
        /// </summary>
        public enum eMsgType
        {
            /// <summary>
            /// The information
            /// </summary>
            Information = 0,

            /// <summary>
            /// The error
            /// </summary>
            Error = 1,

            /// <summary>
            /// The inner error
            /// </summary>
            InnerError = 2,

            /// <summary>
            /// The start block
            /// </summary>
            StartBlock = 3,

            /// <summary>
            /// The end block
            /// </summary>
            EndBlock = 4,

            /// <summary>
            /// The stack trace
            /// </summary>
            StackTrace = 5,

            /// <summary>
            /// The exception
            /// </summary>
            Exception = 6,

            /// <summary>
            /// The legacy debug
            /// </summary>
            LegacyDebug = 7,

            /// <summary>
            /// The facility to catch log lines from statically used components
            /// </summary>
            Static = 8
        }

        /// <summary>
        /// Where to write debug message events
        /// </summary>
        [Flags]
        public enum eDebugTarget
        {
            /// <summary>
            /// The OnWriteLogLine event (Line = string) 
            /// </summary>
            eEvent = 1,

            /// <summary>
            /// The log file
            /// </summary>
            eFile = 2,

            /// <summary>
            /// The OnWriteLogObject event
            /// </summary>
            eObjectEvent = 4
        };

        /// <summary>
        /// Shared lock for the Identity getter, so the one-time System.Web load and the HttpContext
        /// probe are not run concurrently.
        /// </summary>
        private static object threadLock = new object();

        private static bool debugMode = false;
        #region private delegate WriteLogLineExtension OnStaticWriteLogLineExtensionEvent

        /// <summary>
        /// The static line extension event handlers
        /// </summary>
        private static WriteLogLineExtension OnStaticWriteLogLineExtensionEvent;

        #endregion

        #region private delegate WriteLogLine OnStaticWriteLogLineEvent

        /// <summary>
        /// The static line event handlers
        /// </summary>
        private static WriteLogLine OnStaticWriteLogLineEvent;

        #endregion

        #region private delegate WriteLogObjectExtension OnStaticWriteLogObjectExtensionEvent

        /// <summary>
        /// The static object extension event handlers
        /// </summary>
        private static WriteLogObjectExtension OnStaticWriteLogObjectExtensionEvent;

        #endregion

        #region private delegate WriteLogObject OnStaticWriteLogObjectEvent

        /// <summary>
        /// The static object event handlers
        /// </summary>
        private static WriteLogObject OnStaticWriteLogObjectEvent;

        #endregion

        #region private delegate WriteLogObject OnLogObjectCollectorEventEvent

        /// <summary>
        /// The object collector event handlers
        /// </summary>
        private static WriteLogObject OnLogObjectCollectorEventEvent;

        #endregion

        #region private delegate WriteLogObjectExtension OnLogObjectExtensionCollectorEventEvent

        /// <summary>
        /// The object extension collector event handlers
        /// </summary>
        private static WriteLogObjectExtension OnLogObjectExtensionCollectorEventEvent;

        #endregion

        private static bool throwOnException = true;

        private static bool fullStackTrace = false;

        private static string blankID = Guid.Empty.ToString();

        /// <summary>
        /// List with user specific debug engines
        /// </summary>
        internal static Dictionary<string, ALVORIA.CrmDataProvider.BrimeZa.UserDebug> userDebugsByIdentity = new Dictionary<string, ALVORIA.CrmDataProvider.BrimeZa.UserDebug>();

        /// <summary>
        /// The fallback instance of UserDebug.
        /// </summary>
        internal static ALVORIA.CrmDataProvider.BrimeZa.UserDebug staticUserDebug = new ALVORIA.CrmDataProvider.BrimeZa.UserDebug("staticlog.log")
        {
            Identity = "staticlogidentity"
        };

        internal static ALVORIA.CrmDataProvider.BrimeZa.TaggedDebugger taggedDebugger = null;
        internal static System.Reflection.Assembly systemWebAssembly = null;
        # region Fields

        private static readonly LogFileRegistry logFiles = new LogFileRegistry();

        /// <summary>
        /// Der aktuelle Arbeitspfad, in dem das Log abgelegt wird.
        /// </summary>
        private static string debugFolderLocation = null;

        #endregion

        public static bool useTempDirectory = false; //wenn das Log-Verzeichnis nicht gefunden wird dnn wird %temp% aufgerufen

        private static System.Reflection.PropertyInfo userDomainProperty = null;

        private static System.Reflection.PropertyInfo userNameProperty = null;

        private static eDebugTarget debugTarget;

        private static int stackTraceLogDepth;

        private static bool qIV;

        private static System.Reflection.Assembly qIU;

        private static bool pyR;

        /// <summary>
        /// Sets two stack frames of caller detail and routes entries to both the line events and
        /// the file by default. Creating the temp log folder is best effort; on any failure the
        /// folder of the executing assembly is used, and if that also fails the path stays null.
        /// </summary>
        static Logger()
        {
            StackTraceLogDepth = 2;
            Debugtarget = eDebugTarget.eEvent | eDebugTarget.eFile;
            try
            {
                if (DebugFolderLocation == null)
                {
                    // Only used when no log folder has been configured yet (DebugFolderLocation is null).
                    debugFolderLocation = Path.Combine(Path.GetTempPath(), "vendor-logs.example");
                    if (!Directory.Exists(debugFolderLocation))
                    {
                        Directory.CreateDirectory(debugFolderLocation);
                    }
                }
            }
            catch
            {
                try
                {
                    debugFolderLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }
                catch
                {
                    //keine default
                }
            }
        }

        /// <summary>
        /// Gets the identity of the current user or of the hosting context.
        /// </summary>
        public static string Identity
        {
            // Resolution order: the web user from HttpContext.Current.User, then "<domain>_<user>", then
            // the user name alone, then "SilverLight" or "Plugin". The whole lookup is guarded, so any
            // unexpected failure gives "IdentityUnknown" rather than an exception.
            get
            {
                // when running under SilverLight, NO external assemblies are allowed to be referenced (hence no using System.Web or similar)
                IPrincipal user = null;
                string identity = string.Empty;

                lock (Logger.threadLock)
                {
                    try
                    {
                        user = null;
                        identity = string.Empty;
                        try
                        {
                            // System.Web is loaded by reflection, not referenced, so the component
                            // still loads where that assembly is unavailable. A failed load leaves
                            // the field null, and the load is tried again on the next call.
                            if (systemWebAssembly == null)
                            {
                                systemWebAssembly = System.Reflection.Assembly.Load("System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                            }
                        }
                        catch
                        {
                            //nicht im web
                        }
                        try
                        {
                            if (systemWebAssembly != null)
                            {
                                Type type = systemWebAssembly.GetType("System.Web.HttpContext", false);
                                if (type != null)
                                {
                                    PropertyInfo property = type.GetProperty("Current", BindingFlags.Static | BindingFlags.Public);
                                    // Current is null outside a request, so User is only read when
                                    // a context exists.
                                    object context = property.GetValue(null, null);
                                    if (context != null)
                                    {
                                        property = type.GetProperty("User", BindingFlags.Instance | BindingFlags.Public);
                                        user = (IPrincipal)property.GetValue(context, null);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            //not in web
                        }


                        if (user != null)
                        {
                            identity = user.Identity.Name.Replace(@"\", "_");
                        }
                        else
                        {
                            try
                            {
                                // The concatenation throws when either property is missing or
                                // returns null, which falls through to the single-value fallback
                                // below.
                                identity = UserDomainProperty.GetValue(null, null).ToString() + "_" + UserNameProperty.GetValue(null, null);
                            }
                            catch
                            {
                                try
                                {
                                    //fallback
                                    identity = UserNameProperty.GetValue(null, null).ToString();
                                }
                                catch
                                {
                                    try
                                    {
                                        // The presence of this type within the executing assembly
                                        // is what separates a SilverLight build from a plugin
                                        // build.
                                        Type type = System.Reflection.Assembly.GetExecutingAssembly().GetType("ALVORIA.SilverlightDataProvider." + "CrmSoapService" + "." + "DelegateStack");
                                        if (type != null)
                                        {
                                            identity = "SilverLight";
                                        }
                                        else
                                        {
                                            identity = "Plugin";
                                        }
                                    }
                                    catch
                                    {
                                        identity = "Plugin";
                                    }
                                }
                            }
                        }

                        return identity;
                    }
                    catch
                    {
                        return "IdentityUnknown";
                    }
                } //end lock
            }
        }
    }
}
