using System;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions
{
    /// <summary>
    /// What SolutionInstaller installs: the solution file (the name of a resource of this library),
    /// the version the organization needs at least, and whether its plug-ins are activated.
    /// </summary>
    public class SolutionImportOptions
    {
        internal bool ActivatePlugins { get; private set; }
        internal Version SolutionVersion { get; private set; }
        internal string SolutionFile { get; private set; }

        public void SetActivatePlugins(bool inActivatePlugins)
        {
            ActivatePlugins = inActivatePlugins;
        }

        public void SetSolutionVersion(Version inVersion)
        {
            SolutionVersion = inVersion;
        }

        public void SetSolutionFile(string inSolutionFile)
        {
            SolutionFile = inSolutionFile;
        }
    }
}
