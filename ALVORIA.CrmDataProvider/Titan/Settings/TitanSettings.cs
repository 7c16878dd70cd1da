using ALVORIA.CrmDataProvider.BrimeZa;

namespace ALVORIA.CrmDataProvider.Titan.Settings
{
    /// <summary>
    /// Switches of the programs' own tracing.
    /// </summary>
    public static class TitanSettings
    {
        /// <summary>
        /// Whether debugging is on (the BrimeZa logging, e.g. after ManagedConnection.LogGlobal = true).
        /// </summary>
        public static bool Debug
        {
            get { return Debugger.DebuggingIsActive; }
        }
    }
}
