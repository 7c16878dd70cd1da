namespace ALVORIA.CrmDataProvider.Crm5.Solutions
{
    /// <summary>
    /// The configuration solution, DocumentsCorePackServerConfig: the ribbons, navigation links
    /// and plug-in steps the config tool sets up in the organization.
    /// </summary>
    public class ConfigSolution
    {
        private const string CONFIGSOLUTION = "DocumentsCorePackServerConfig";
        private const string ALLENTITIESSOLUTION = "DocumentsCorePackServerConfigAllEntities";

        /// <summary>
        /// The configuration solution as exported now. Before its first import it is the
        /// all-entities solution under the configuration solution's name; null when neither is
        /// installed.
        /// </summary>
        public static MsCrmExportedSolution GetConfigSolution(ManagedConnection inConnection)
        {
            MsCrmExportedSolution solution = MsCrmLiveSolution.Export(CONFIGSOLUTION, inConnection);
            if (solution == null)
            {
                solution = MsCrmLiveSolution.Export(ALLENTITIESSOLUTION, inConnection);
                if (solution != null)
                {
                    solution.UniqueName = CONFIGSOLUTION;
                }
            }
            return solution;
        }
    }
}
