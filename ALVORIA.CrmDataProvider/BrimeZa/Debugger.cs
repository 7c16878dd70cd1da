/*
 * Central static hub for diagnostic logging. It holds the global switches: whether debugging is
 * active, where output goes, stack trace depth, whether caught errors are rethrown, and full stack
 * traces. It also holds the output folder and a registry of debuggers keyed by the caller's
 * identity, plus per-request debuggers kept in a weak table. Identity reads the current web
 * principal from HttpContext by reflection, falls back to the Environment user properties, and
 * then falls back to a fixed label. A lazily built static debugger forwards its lines and objects
 * to the static events declared here. One lock object serialises debugger creation, identity
 * lookup and directory creation, and the static constructor picks a default folder under the temp
 * path.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
	public static partial class Debugger
	{
		/// <summary>
		/// Values are powers of two so targets combine; for example eEvent | eFile is 3, which is
		/// the default held in mdebugtarget.
		/// </summary>
		[Flags]
		public enum eDebugTarget {
			eEvent = 1,
			eFile = 2,
			eObjectEvent = 4
		}
        #region Event Collect Delegates
        /// <summary>
        /// The message is passed by ref, so in a multicast invocation each handler sees the string
        /// as rewritten by the handlers before it.
        /// </summary>
        public delegate void WriteLogLine(ref string msg);
        public delegate void WriteLogLineExtension(ref string msg, IDebugDataExtensionBase dbgExtensionData);
        public delegate void WriteLogObject(DebugLine msg);
        public delegate void WriteLogObjectExtension(DebugLine msg, IDebugDataExtensionBase dbgExtensionData);

        /// <summary>
        /// Backing fields for the custom events below; a custom event cannot be invoked directly,
        /// so the forwarding methods in this class test and call these fields instead.
        /// </summary>
        static WriteLogLineExtension OnStaticWriteLogLineExtensionEvent;
        static WriteLogLine OnStaticWriteLogLineEvent;
        static WriteLogObjectExtension OnStaticWriteLogObjectExtensionEvent;
        static WriteLogObject OnStaticWriteLogObjectEvent;
        static WriteLogObject OnLogObjectCollectorEventEvent;
        static WriteLogObjectExtension OnLogObjectExtensionCollectorEventEvent;

        /// <summary>
        /// The accessors just combine into or remove from the private field; removing a handler
        /// that was never added leaves the field unchanged.
        /// </summary>
        public static event WriteLogLineExtension OnStaticWriteLogLineExtension
        {
            add { OnStaticWriteLogLineExtensionEvent += value; }
            remove { OnStaticWriteLogLineExtensionEvent -= value; }
        }
        public static event WriteLogLine OnStaticWriteLogLine
        {
            add { OnStaticWriteLogLineEvent += value; }
            remove { OnStaticWriteLogLineEvent -= value; }
        }
        public static event WriteLogObjectExtension OnStaticWriteLogObjectExtension
        {
            add { OnStaticWriteLogObjectExtensionEvent += value; }
            remove { OnStaticWriteLogObjectExtensionEvent -= value; }
        }
        public static event WriteLogObject OnStaticWriteLogObject
        {
            add { OnStaticWriteLogObjectEvent += value; }
            remove { OnStaticWriteLogObjectEvent -= value; }
        }
        /// <summary>
        /// These collector events are raised only through the public Debugger_On... methods below,
        /// not by the static debugger's forwarding handlers.
        /// </summary>
        public static event WriteLogObject OnLogObjectCollectorEvent
        {
            add { OnLogObjectCollectorEventEvent += value; }
            remove { OnLogObjectCollectorEventEvent -= value; }
        }
        public static event WriteLogObjectExtension OnLogObjectExtensionCollectorEvent
        {
            add { OnLogObjectExtensionCollectorEventEvent += value; }
            remove { OnLogObjectExtensionCollectorEventEvent -= value; }
        }
        #endregion

        #region Members

        /// <summary>
        /// Define the maximum size of the debug file, by default up to 10MB
        /// </summary>
        internal const int MAX_LOGFILE_SIZE = 10 * 1024 * 1024; // default  10MB
        /// <summary>
        /// Guards directory creation, static debugger creation, Identity and the knownDebugger
        /// registry; C# lock is re-entrant, so UserDebugger calling Identity under the same lock
        /// does not deadlock.
        /// </summary>
        static object threadLock = new object();

        /// <summary>
        /// Off by default; CreateDirectoryTree and the DebugFolderLocation setter log about
        /// themselves only once DebuggingIsActive is set to true.
        /// </summary>
        private static bool debugMode = false;
        private static eDebugTarget mdebugtarget = eDebugTarget.eEvent | eDebugTarget.eFile;
        /// <summary>
        /// Default depth of 2, exposed through StackTraceLogDepth.
        /// </summary>
        private static int mstackTraceLogDepth = 2;
        private static bool throwOnException = true;
        private static bool fullStackTrace = false;
        
        /// <summary>
        /// Returns empty guid as string
        /// </summary>
        static string blankID = System.Guid.Empty.ToString();
        
        /// <summary>
        /// Keys are the identity alone, identity plus "_" plus a Guid, or identity plus a log file
        /// name. The methods here only add entries, so a key returns the same UserDebug on every
        /// later call.
        /// </summary>
        internal static Dictionary<string, UserDebug> knownDebugger = new Dictionary<string, UserDebug>();
        /// <summary>
        /// The debugger of each request, kept only as long as the request's extension object lives.
        /// </summary>
        internal static ConditionalWeakTable<IDebugDataExtensionBase, UserDebug> requestDebugger = new ConditionalWeakTable<IDebugDataExtensionBase, UserDebug>();

        /// <summary>
        /// Backs both StaticDebugger and StaticDebugFileName; it starts with the file name
        /// "staticlog.log".
        /// </summary>
        internal static UserDebug staticUser = new UserDebug("staticlog.log");
        /// <summary>
        /// Stays null until StaticDebugger is first read.
        /// </summary>
        internal static TaggedDebugger staticDebug = null;

        /// <summary>
        /// Cached after the first successful load in Identity; while it is still null, each
        /// Identity call tries the load again.
        /// </summary>
        internal static Assembly systemWebAssembly = null;

        /// <summary>
        /// Its Logs collection is emptied whenever DebugFolderLocation changes to a different path.
        /// </summary>
        private static LogFiles mlogFiles = new LogFiles();
        private static string debugFolderLocation = null;
        /// <summary>
        /// Cached reflection handles for Environment.UserDomainName and Environment.UserName,
        /// filled on first use.
        /// </summary>
        private static PropertyInfo userDomainProperty = null;
        private static PropertyInfo userNameProperty = null;
        #endregion

        #region Properties

        /// <summary>
        /// Where to write the debug information
        /// </summary>
        public static eDebugTarget Debugtarget
        {
            get { return mdebugtarget; }
            // Any value is stored as given, including combinations or numbers outside the declared
            // flags.
            set { mdebugtarget = value; }
        }

        /// <summary>
        /// Amount of depth added to stack trace entries.
        /// </summary>
        public static int StackTraceLogDepth
        {
            get { return mstackTraceLogDepth; }
            // There is no range check, so zero or negative values are stored unchanged.
            set { mstackTraceLogDepth = value; }
        }

        #region Properties for Logging

        //*********************************************************************
        //
        // Get the user debugging log file 
        //
        //*********************************************************************
        internal static LogFiles LogFiles
        {
            get { return mlogFiles; }
            set { mlogFiles = value; }
        }

        /// <summary>
        /// Throw inner most exception that occure during debugging activity
        /// </summary>
        public static bool ThrowOnException
        {
            // Defaults to true; CreateDirectoryTree reads it to decide whether a caught exception
            // is rethrown or swallowed.
            get { return throwOnException; }
            set { throwOnException = value; }
        }

        /// <summary>
        /// Generate Full stack trace
        /// this has some impact on the overall performance
        /// </summary>
        public static bool FullStackTrace
        {
            get { return fullStackTrace; }
            set { fullStackTrace = value; }
        }

        /// <summary>
        /// DebugFile folder location
        /// </summary>
        public static string DebugFolderLocation
        {
            get { return debugFolderLocation; }
            set
            {
                // Reading StaticDebugger here creates the static debugger if it does not exist
                // yet.
                if (DebuggingIsActive)
                {
                    StaticDebugger.Information("Set DebugFolderLocation to " + value);
                }
                // A null value fails inside CreateDirectoryTree, and whether the setter then
                // throws depends on ThrowOnException; if the failure is swallowed, the rest of the
                // setter still runs.
                if (!System.IO.Directory.Exists(value))
                {
                    if (DebuggingIsActive)
                    {
                        StaticDebugger.Information("Create DebugFolderLocation, folder doesnt exist");
                    }
                    CreateDirectoryTree(value);
                }

                // The comparison is ordinal and case-sensitive, so "C:\Logs" and "c:\logs" count
                // as a change and clear the logs, while setting the same string again keeps them.
                if (debugFolderLocation != value)
                {
                    LogFiles.Logs.Clear();
                }

                // This is assigned only after creation succeeds or its failure is swallowed; a
                // rethrown failure leaves both the field and Logs untouched.
                debugFolderLocation = value;
            }
        }

        //*********************************************************************
        /// <summary>
        ///     Create a directory tree given the path, up to the last part of the path
        /// </summary>
        /// <param name="inPath">Path to create</param>
        //*********************************************************************
        [MethodName("CreateDirectoryTree")]
        public static void CreateDirectoryTree(string inPath)
        {
            // The whole walk runs under threadLock, so two callers cannot create the same segments
            // at the same time.
            lock (threadLock)
            {
                // dbg stays null unless debugging was active on entry, which is why every later
                // use also checks dbg for null.
                IDebugger dbg = null;
                if (DebuggingIsActive)
                {
                    dbg = UserDebugger.StartMemberDebugging();
                }
                try
                {
                    // remove first folder name already done with drive letter.
                    string[] paths = inPath.Substring(inPath.IndexOf(@"\") + 1).Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
                    // The root prefix keeps everything up to and including the first backslash.
                    // For "C:\a\b", paths is ["a","b"] and path is "C:\", giving C:\a and then
                    // C:\a\b. With no backslash, as in "logs", IndexOf returns -1, so paths is
                    // ["logs"] and path is "".
                    string path = inPath.Substring(0, inPath.IndexOf(@"\") + 1);
                    // For a UNC path, the prefix and segments computed above are replaced. For
                    // "\\srv\share\dir", the backslash after the server name is at index 5, so
                    // path is "\\srv\" and paths is ["share","dir"].
                    if (inPath.StartsWith(@"\\"))
                    {
                        paths = inPath.Substring(inPath.IndexOf(@"\", 2) + 1).Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
                        path = inPath.Substring(0, inPath.IndexOf(@"\", 2) + 1);
                    }
                    foreach (string folder in paths)
                    {
                        path = System.IO.Path.Combine(path, folder);
                        // Segments that already exist are skipped, so an existing tree is walked
                        // without changes.
                        if (!System.IO.Directory.Exists(path))
                        { // if we don't have permissions on the folder path, it'll fail
                            System.IO.Directory.CreateDirectory(path);
                        }
                    }
                    // The dbg null check covers debugging being switched on after entry, when no
                    // member debugging was started.
                    if (DebuggingIsActive && dbg != null)
                    {
                        dbg.Information("finished");
                    }
                }
                catch (Exception ex)
                {
                    if (DebuggingIsActive && dbg != null)
                    {
                        dbg.Error(ex);
                        // Each inner exception is logged separately, going from the outermost
                        // cause inward.
                        for (Exception inEx = ex.InnerException; inEx != null; inEx = inEx.InnerException)
                        {
                            dbg.InnerError(inEx);
                        }
                        dbg.LastException = ex;
                    }
                    // When ThrowOnException is false, the exception is swallowed and the method
                    // returns normally, with the tree possibly only partly created.
                    if (ThrowOnException)
                    {
                        // rethrow the exception.
                        throw ex;
                    }
                    if (DebuggingIsActive && dbg != null)
                    {
                        dbg.Information(@"ExceptionHandling returning");
                    }
                }
                finally
                {
                    // Runs on success, on a swallowed error and on a rethrow alike, so
                    // StopMemberDebugging always pairs with the StartMemberDebugging above.
                    if (DebuggingIsActive && dbg != null)
                    {
                        dbg.StopMemberDebugging();
                    }
                }
            }
        }

        //*********************************************************************
        /// <summary>
        ///     Path to a file to debug to for a static location, only works when plugin doesn't have db access info.
        /// 
        ///     Set once at the start and don't set again, the framework does not like this!
        /// </summary>
        //*********************************************************************
        public static string StaticDebugFileName
        {
            // This is a pass-through to staticUser, which the static debugger is built on.
            get { return staticUser.DebugFileName; }
            set { staticUser.DebugFileName = value; }
        }

        #endregion


        #endregion

        /// <summary>
        /// Field initializers run first and leave debugFolderLocation null, so the temp path branch
        /// is always taken. If combining the path or creating the folder throws, the folder of the
        /// executing assembly is used instead. If that also throws, whatever value was already
        /// assigned is kept, possibly the temp path.
        /// </summary>
        static Debugger()
        {
            // Best folder for storing output?!
            try
            {
                if (debugFolderLocation == null)
                {
                    debugFolderLocation = System.IO.Path.Combine(
                        System.IO.Path.GetTempPath(),
                        "logvendor.example");
                    if (!System.IO.Directory.Exists(debugFolderLocation))
                    {
                        System.IO.Directory.CreateDirectory(debugFolderLocation);
                    }
                }
            }
            catch
            {
                try
                {
                    debugFolderLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                }
                catch
                {}
            }
        }
        /// <summary>
        /// Raises the collector event for callers outside this class; with no subscribers it does
        /// nothing.
        /// </summary>
        public static void Debugger_OnLogObjectCollectorEvent(DebugLine msg)
        {
            if (OnLogObjectCollectorEventEvent != null)
            {
                OnLogObjectCollectorEventEvent(msg);
            }
        }
        public static void Debugger_OnLogObjectExtensionCollectorEvent(DebugLine msg, IDebugDataExtensionBase dbgExtensionData)
        {
            if (OnLogObjectExtensionCollectorEventEvent != null)
            {
                OnLogObjectExtensionCollectorEventEvent(msg, dbgExtensionData);
            }
        }

        #region Static Debugger

        //*********************************************************************
        //
        // Get the Static debugger
        //
        //*********************************************************************
        public static IStaticDebugger StaticDebugger
        {
            get
            {
                lock (threadLock)
                {
                    // The check runs under threadLock, so only one TaggedDebugger is ever built
                    // and its forwarding handlers are attached just once.
                    if (staticDebug == null)
                    {
                        staticDebug = new TaggedDebugger(staticUser,0);
                        staticDebug.MethodName = "StaticDebugging";
                        // These four handlers forward lines and objects from the static log to the
                        // static events declared on this class; added once, with the static log.
                        staticDebug.OnWriteLogLine += new WriteLogLine(staticDebug_OnWriteLogLine);
                        staticDebug.OnWriteLogLineExtension += new WriteLogLineExtension(staticDebug_OnWriteLogLineExtension);
                        staticDebug.OnWriteLogObject += new WriteLogObject(staticDebug_OnWriteLogObject);
                        staticDebug.OnWriteLogObjectExtension += new WriteLogObjectExtension(staticDebug_OnWriteLogObjectExtension);
                    }
                    return staticDebug;
                }
            }
        }

        /// <summary>
        /// Relays the static debugger's events to the matching public static events; each relay
        /// does nothing when there are no subscribers.
        /// </summary>
        static void staticDebug_OnWriteLogObjectExtension(DebugLine msg, IDebugDataExtensionBase dbgExtensionData)
        {
            if (OnStaticWriteLogObjectExtensionEvent != null)
            {
                OnStaticWriteLogObjectExtensionEvent(msg, dbgExtensionData);
            }
        }

        static void staticDebug_OnWriteLogLineExtension(ref string msg, IDebugDataExtensionBase dbgExtensionData)
        {
            if (OnStaticWriteLogLineExtensionEvent != null)
            {
                // The ref is passed on, so a subscriber's change to the text reaches whatever
                // raised the static debugger's event.
                OnStaticWriteLogLineExtensionEvent(ref msg, dbgExtensionData);
            }
        }

        static void staticDebug_OnWriteLogObject(DebugLine msg)
        {
            if (OnStaticWriteLogObjectEvent != null)
            {
                OnStaticWriteLogObjectEvent(msg);
            }
        }

        static void staticDebug_OnWriteLogLine(ref string msg)
        {
            if (OnStaticWriteLogLineEvent != null)
            {
                OnStaticWriteLogLineEvent(ref msg);
            }
        }

        #endregion

        #region User Debugger

        public static PropertyInfo UserDomainProperty
        {
            get
            {
                if (userDomainProperty == null)
                {
                    // The lookup is not locked; two threads may both look it up, and they store
                    // the same PropertyInfo.
                    userDomainProperty = typeof(Environment).GetProperty("UserDomainName", BindingFlags.Static | BindingFlags.Public);
                }
                return userDomainProperty;
            }
        }
        public static PropertyInfo UserNameProperty
        {
            get
            {
                if (userNameProperty == null)
                {
                    userNameProperty = typeof(Environment).GetProperty("UserName", BindingFlags.Static | BindingFlags.Public);
                }
                return userNameProperty;
            }
        }
        /// <summary>
        /// Identity is resolved in this order: the web principal's name, then domain_user from
        /// Environment, then the user name alone, and then "SilverLight" or "Plugin". Any failure
        /// outside the guarded steps returns "IdentityUnknown".
        /// </summary>
        public static string Identity
        {
            get
            {
                lock (threadLock)
                {
                    try
                    {
                        System.Security.Principal.IPrincipal iWI = null;
                        string identityName = string.Empty;

                        // get the users name
                        try
                        {
                            if (systemWebAssembly == null)
                            {
                                // If this load fails, systemWebAssembly stays null, so GetType in
                                // the next block throws; that is caught, and iWI stays null.
                                systemWebAssembly = Assembly.Load("System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                            }
                        }
                        catch
                        {}
                        try
                        {
                            Type httpContextType = systemWebAssembly.GetType("System.Web.HttpContext", false);
                            if (httpContextType != null)
                            {
                                PropertyInfo getCurrent = httpContextType.GetProperty("Current", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                                // Current is null outside a web request, so the code falls through
                                // to the Environment-based names.
                                object context = getCurrent.GetValue(null,null);
                                if (context != null)
                                {
                                    PropertyInfo getUser = httpContextType.GetProperty("User", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                                    iWI = (System.Security.Principal.IPrincipal)getUser.GetValue(context, null);
                                }
                            }
                        }
                        catch{}
                        if (iWI != null)
                        {
                            // Backslashes become underscores, so a principal named "DOMAIN\jdoe"
                            // yields "DOMAIN_jdoe", which matches the shape of the Environment
                            // fallback.
                            identityName = iWI.Identity.Name.Replace(@"\", @"_"); 
                        }
                        else
                        {
                            try
                            {
                                // Reflection wraps a throwing getter in an exception, which moves
                                // to the user-name-only attempt. A null user name is allowed here,
                                // because string concatenation treats null as empty.
                                identityName = UserDomainProperty.GetValue(null,null).ToString() + "_" + UserNameProperty.GetValue(null,null);
                            }
                            catch
                            {
                                try
                                {
                                    identityName = UserNameProperty.GetValue(null, null).ToString();
                                }
                                catch
                                {
                                    // for CRM 2011 the above call fails to get the user name, will be shared debugfile ....
                                    try
                                    {
                                        // Silverlight and CRM plugin are run from the same AppDomain so all methods
                                        // are secure to use the DataProvider object so if the HttpContext object
                                        // doesnt exist then it is for the Sandbox. 
                                        Type silverType = Assembly.GetExecutingAssembly().GetType("ALVORIA.SilverlightDataProvider.CrmSoapService.DelegateStack");
                                        // This GetType overload returns null when the type is
                                        // absent rather than throwing, so the choice between
                                        // "SilverLight" and "Plugin" rests on that null test.
                                        if (silverType != null) // we are in silverlight
                                        {
                                            identityName = "SilverLight";
                                        }
                                        else
                                        {
                                            identityName = "Plugin";
                                        }
                                    }
                                    catch
                                    {
                                        identityName = "Plugin";
                                    }

                                }
                            }
                        }
                        return identityName;
                    }
                    catch
                    {
                        return "IdentityUnknown";
                    }
                }
            }
        }
        /// <summary>
        /// Gives one debugger per identity, built with the parameterless UserDebug on first request
        /// and reused afterwards.
        /// </summary>
        public static UserDebug UserDebugger
        {
            get
            {
                lock (threadLock)
                {
                    string dbgKey = Identity;
                    if (!knownDebugger.ContainsKey(dbgKey))
                    {
                        UserDebug dbg = new UserDebug();
                        knownDebugger.Add(dbgKey, dbg);
                    }
                    return knownDebugger[dbgKey];
                }
            }
        }
        /// <summary>
        /// The key is the identity, an underscore and the Guid text, so each identity and Guid pair
        /// gets its own debugger. Tag is set only when the entry is created.
        /// </summary>
        public static UserDebug PluginDebugger(Guid inInstanceDelimiter)
        {
            lock (threadLock)
            {
                string dbgKey = Identity + "_" + inInstanceDelimiter.ToString();
                if (!knownDebugger.ContainsKey(dbgKey))
                {
                    UserDebug dbg = new UserDebug();
                    dbg.Tag = inInstanceDelimiter;
                    knownDebugger.Add(dbgKey, dbg);
                }
                return knownDebugger[dbgKey];
            }
        }
        public static UserDebug PluginDebuggerNoSandbox(IDebugDataExtensionBase inDebugExtensionBase)
        {
            lock (threadLock)
            {
                // Every request, that is its extension object, gets its own debugger, the same one on
                // each call, which goes when the request's object goes. A null extension object throws
                // here, while the lock is held.
                return requestDebugger.GetValue(inDebugExtensionBase, delegate(IDebugDataExtensionBase request) { return new UserDebug("", request); });
            }
        }
        /// <summary>
        /// The file name is appended with no separator, so "DOMAIN_jdoe" and "a.log" give
        /// "DOMAIN_jdoea.log". With an empty file name, the key equals the plain identity key used
        /// by UserDebugger, so both return whichever entry was created first.
        /// </summary>
        public static UserDebug UserDebuggerWithSpecificLogFile(string logFileName)
        {
            lock (threadLock)
            {
                string dbgKey = Identity;
                dbgKey += logFileName;
                if (!knownDebugger.ContainsKey(dbgKey))
                {
                    UserDebug dbg = new UserDebug(logFileName);
                    knownDebugger.Add(dbgKey, dbg);
                }
                return knownDebugger[dbgKey];
            }
        }

        /// <summary>
        /// This uses the same key scheme as UserDebuggerWithSpecificLogFile, so the two share
        /// entries. The extension object is attached only when this call creates the entry, and
        /// later calls with another extension object get the first debugger.
        /// </summary>
        public static UserDebug UserDebuggerWithSpecificLogFileNoSandbox(string logFileName, IDebugDataExtensionBase inDbgExtensionBase)
        {
            lock (threadLock)
            {
                string dbgKey = Identity;
                dbgKey += logFileName;
                if (!knownDebugger.ContainsKey(dbgKey))
                {
                    UserDebug dbg = new UserDebug(logFileName, inDbgExtensionBase);
                    knownDebugger.Add(dbgKey, dbg);
                }
                return knownDebugger[dbgKey];
            }
        }

        /// <summary>
        /// Each member has an explicit value from 0 to 8.
        /// </summary>
        public enum eMsgType{		
            Information	 = 0,
            Error		 = 1,
            InnerError	 = 2,
            StartBlock	 = 3,
            EndBlock	 = 4,
            StackTrace	 = 5, 
            Exception	 = 6,
            LegacyDebug	 = 7,
            Static       = 8
        }


        #endregion

        #region Methods

        //*********************************************************************
        //
        // Should Debugging be active
        //
        //*********************************************************************
        public static bool DebuggingIsActive
        {
            // This is a plain static flag with no lock, read by many members of this class to
            // decide whether to log.
            get { return debugMode; }
            set { debugMode = value; }
        }

        //*********************************************************************
        //
        // Should Fetch Debugging activities be logged.
        // Fetch are requests to CRM
        //
        //*********************************************************************
        public static bool FetchDebuggingIsActive
        {
            // An auto-property that starts false and is not read anywhere in this class.
            get;
            set;
        }

        //*********************************************************************
        /// <summary>
        ///     Compress the normal debug log file on disk to save space
        /// </summary>
        /// <param name="logFileName">debug log file name</param>
        /// <returns></returns>
        //*********************************************************************
        internal static bool ZipLogFile(string logFileName)
        {
            // Delegates to ZipFunctions and returns its success flag unchanged.
            return ZipFunctions.ZipLogFile(logFileName);
        }
        //*********************************************************************
        /// <summary>
        ///     Compress the normal debug log file on disk to save space.
        ///         Overload function to allow for the zip file to have the debug info in the name.
        /// </summary>
        /// <param name="logFileName">debug log file name</param>
        /// <param name="addDateToZipFileName">to append timestamp to the zip file name or not</param>
        /// <returns></returns>
        //*********************************************************************
        internal static bool ZipLogFile(string logFileName, bool addDateToZipFileName)
        {
            // This is the same delegation, passing through the flag that controls whether a
            // timestamp goes into the zip file name.
            return ZipFunctions.ZipLogFile(logFileName, addDateToZipFileName);
        }

        #endregion
    }
}
