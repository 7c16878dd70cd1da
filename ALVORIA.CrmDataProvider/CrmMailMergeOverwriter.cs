using System;
using ALVORIA.CrmDataProvider.Crm5.Solutions;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// Replaces the CRM's own Mail Merge by the product's document creation.
    /// </summary>
    public static class CrmMailMergeOverwriter
    {
        /// <summary>
        /// Installs the solution that hides the CRM's Mail Merge buttons in the application ribbon
        /// (essentials\DocumentsCorePackServerMailMerge.zip).
        /// </summary>
        public static void Overwrite(ManagedConnection inConnection)
        {
            SolutionImportOptions mailMergeSolution = new SolutionImportOptions();
            mailMergeSolution.SetActivatePlugins(false);
            mailMergeSolution.SetSolutionVersion(new Version("2013.9"));
            mailMergeSolution.SetSolutionFile("essentials\\DocumentsCorePackServerMailMerge.zip");
            if (!SolutionInstaller.Instance.LoadSolutionFromResource(mailMergeSolution, false, inConnection))
            {
                throw new Exception("Unable to import solution: mail merge");
            }
        }
    }
}
