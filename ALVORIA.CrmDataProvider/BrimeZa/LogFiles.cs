/*
 * Keeps a dictionary of log file settings keyed by string, created empty when the object is built.
 */
namespace ALVORIA.CrmDataProvider.BrimeZa
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Version 1.0.1
    /// Zip old log files on service restart 
    /// 
    /// debug logfile management
    /// </summary>
    internal sealed class LogFiles
    {

        /// <summary>
        /// Created once in the constructor and never replaced; callers add and remove entries
        /// through Logs.
        /// </summary>
        private Dictionary<string, LogFileHelper> logs;

        public Dictionary<string, LogFileHelper> Logs
        {
            get 
            {
                return this.logs;
            }
        }

        public LogFiles()
        {
            this.logs = new Dictionary<string, LogFileHelper>();
        }
    }
}
