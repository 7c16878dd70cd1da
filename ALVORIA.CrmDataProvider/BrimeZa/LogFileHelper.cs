/*
 * Holds the name and size setting for one debug log file in two plain, read-write properties, with
 * no checks on either value.
 */
namespace ALVORIA.CrmDataProvider.BrimeZa
{
    using System;

    /// <summary>
    /// Version 1.0.1
    /// Zip old log files on service restart 
    /// 
    /// debug logfile helper
    /// </summary>
    internal sealed class LogFileHelper
    {
        private string logFileName;
        private int logFileSize;

        public string LogFileName
        {
            get
            {
                return this.logFileName;
            }
            set
            {
                this.logFileName = value;
            }

        }

        public int LogFileSize
        {
            get
            {
                return this.logFileSize;
            }
            set
            {
                this.logFileSize = value;
            }
        }

        /// <summary>
        /// Stores both arguments as given; a null name or a negative size is accepted.
        /// </summary>
        public LogFileHelper(string logFileName, int logFileSize)
        {
            this.logFileName = logFileName;
            this.logFileSize = logFileSize;
        }

    }
}
