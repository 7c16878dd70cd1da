using Microsoft.Win32;
using System.Collections;
using System.Collections.Generic;

namespace ___codefort {
    /// <summary>
    /// wrapper to get and set registry values
    /// </summary>
    public class RegistryStore {
        #region "delegates"
        /// <summary>
        /// write log value
        /// </summary>
        /// <param name="msg"></param>
        public delegate void LogEvent(string msg);
        /// <summary>
        /// Chooses the hive that registryRoot is read under; only these two are offered.
        /// </summary>
        public enum HiveBase {
            LocalMachine,
            CurrentUser
        }

        #endregion

        #region "event handlers"

        private LogEvent onLog;

        #endregion

        #region "Variables"
        SortedList values;
        HiveBase hiveBase;
        /// <summary>
        /// Path under the chosen hive, such as Software/&lt;Appname&gt;.
        /// </summary>
        private string registryRoot = string.Empty;

        #endregion
        /// <summary>
        /// simple registry factories
        /// </summary>
        /// <param name="inHiveBase">hk_local, etc</param>    
        /// <param name="inRegistryRoot">Software/&lt;Appname&gt;</param>
        public RegistryStore(HiveBase inHiveBase, string inRegistryRoot) {
            hiveBase = inHiveBase;
            // Stored as given, with no check for null or empty.
            registryRoot = inRegistryRoot;
            values = new SortedList();
        }

    }
}
