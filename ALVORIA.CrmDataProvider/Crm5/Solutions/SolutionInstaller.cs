using System;
using System.IO;
using Microsoft.Xrm.Sdk;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions
{
    /// <summary>
    /// Installs the product's solutions, which this library carries as resources named by their
    /// file's name (e.g. "DocumentsCorePackServerCore.zip" for "essentials\DocumentsCorePackServerCore.zip").
    /// </summary>
    public class SolutionInstaller
    {
        private static readonly SolutionInstaller instance = new SolutionInstaller();

        public static SolutionInstaller Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Imports the solution unless the organization has it already in the version asked for or
        /// a later one. True when it is installed afterwards.
        /// </summary>
        public bool LoadSolutionFromResource(SolutionImportOptions inOptions, bool inProtected, ManagedConnection inConnection)
        {
            MsCrmExportedSolution solution;
            string name = inOptions.SolutionFile.Substring(inOptions.SolutionFile.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            using (Stream resource = typeof(SolutionInstaller).Assembly.GetManifestResourceStream(name))
            {
                if (resource == null)
                {
                    inConnection.DebugMsg("The solution " + inOptions.SolutionFile + " is not a resource of " + typeof(SolutionInstaller).Assembly.GetName().Name);
                    return false;
                }
                MemoryStream zip = new MemoryStream();
                resource.CopyTo(zip);
                solution = new MsCrmExportedSolution(zip.ToArray(), null, inConnection);
            }
            Entity installed = MsCrmLiveSolution.Retrieve(solution.UniqueName, inConnection);
            if (installed != null && new Version((string)installed["version"]) >= inOptions.SolutionVersion)
            {
                return true;
            }
            solution.ActivatePlugins = inOptions.ActivatePlugins;
            return solution.ImportAsProtected(inProtected);
        }
    }
}
