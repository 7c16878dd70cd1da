using System.Collections;
using System.Collections.Generic;

namespace ___codefort {
    /// <summary>
    /// Simple class to create text logs.  
    /// </summary>
    public partial class LocationLogger {
        #region "delegates"
        /// <summary>
        /// write log value
        /// </summary>
        /// <param name="msg">message</param>
        public delegate void LogEvent(string msg);
        #endregion

        #region "event handlers"
        private LogEvent onLog;
        #endregion

        #region "variables"
        /// <summary>
        /// Still empty during the constructor's first WriteEntry call, because the location is
        /// assigned only after it.
        /// </summary>
        private string logLocation = string.Empty;
        private SortedList entries;
        #endregion

        /// <summary>
        /// begin a file logging
        /// </summary>
        /// <param name="location">file path</param>
        public LocationLogger(string location) {
            WriteEntry("Initialized");
            logLocation = location;
            WriteEntry("Initial location " + location);
            // Created only after both WriteEntry calls above, so those calls run while entries is
            // still null.
            entries = new SortedList();
        }

        /// <summary>
        /// Keeps a time-stamped entry, once the list exists, and hands it to the log handler.
        /// </summary>
        /// <param name="msg">message</param>
        private void WriteEntry(string msg) {
            string entry = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + " " + msg;
            if (entries != null) {
                entries.Add(entries.Count, entry);
            }
            if (onLog != null) {
                onLog(entry);
            }
        }
    }
}
