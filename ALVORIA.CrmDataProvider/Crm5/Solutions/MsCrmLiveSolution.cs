using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions
{
    /// <summary>
    /// A solution installed in the organization (its solution record).
    /// </summary>
    public class MsCrmLiveSolution
    {
        /// <summary>
        /// The solution record of that unique name (with its version), or null.
        /// </summary>
        internal static Entity Retrieve(string inUniqueName, ManagedConnection inConnection)
        {
            QueryExpression query = new QueryExpression("solution");
            query.ColumnSet = new ColumnSet("uniquename", "version");
            query.Criteria.AddCondition("uniquename", ConditionOperator.Equal, inUniqueName);
            EntityCollection solutions = inConnection.CrmCommunicator.RetrieveMultiple(query);
            return solutions.Entities.Count > 0 ? solutions.Entities[0] : null;
        }

        /// <summary>
        /// The solution's file as CRM exports it now (unmanaged), or null when it is not installed.
        /// </summary>
        internal static MsCrmExportedSolution Export(string inUniqueName, ManagedConnection inConnection)
        {
            if (Retrieve(inUniqueName, inConnection) == null)
            {
                return null;
            }
            OrganizationRequest request = new OrganizationRequest("ExportSolution");
            request["SolutionName"] = inUniqueName;
            request["Managed"] = false;
            return new MsCrmExportedSolution((byte[])inConnection.CrmCommunicator.Execute(request).Results["ExportSolutionFile"], null, inConnection);
        }

        /// <summary>
        /// Uninstalls the solution, if it is installed.
        /// </summary>
        public static void DeleteSolution(string inUniqueName, ManagedConnection inConnection)
        {
            Entity solution = Retrieve(inUniqueName, inConnection);
            if (solution != null)
            {
                inConnection.CrmCommunicator.Delete("solution", solution.Id);
            }
        }
    }
}
