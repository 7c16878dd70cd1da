using System;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// The TemplateImporter's names for the BrimeZa logging: the static members set the Debugger,
    /// GetDebugManager() gives the user's log (its file, its member scopes) and logs the program's
    /// errors and its end to the static log.
    /// </summary>
    public class DebugManager
    {
        private static readonly DebugManager debugManager = new DebugManager();

        public static bool DebugEnabled
        {
            get { return Debugger.DebuggingIsActive; }
            set { Debugger.DebuggingIsActive = value; }
        }

        public static void SetDebugPath(string path)
        {
            Debugger.DebugFolderLocation = path;
        }

        public static void InitStaticDebugFile(string fileName)
        {
            Debugger.StaticDebugFileName = fileName;
        }

        public static DebugManager GetDebugManager()
        {
            return debugManager;
        }

        public string DebugFileName
        {
            get { return Debugger.UserDebugger.DebugFileName; }
            set { Debugger.UserDebugger.DebugFileName = value; }
        }

        public IDebugger StartMemberDebugging(string memberName, string message)
        {
            return Debugger.UserDebugger.StartMemberDebugging(memberName, message);
        }

        public void Error(Exception ex)
        {
            Debugger.StaticDebugger.Error(ex);
        }

        public void StopMemberDebugging(string message)
        {
            Debugger.StaticDebugger.StopMemberDebugging(message);
        }
    }
}
