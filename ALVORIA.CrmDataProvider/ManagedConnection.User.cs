using System;
using System.Globalization;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace ALVORIA.CrmDataProvider
{
    public partial class ManagedConnection
    {
        /// <summary>
        /// The language of the connection's CRM user (uilanguageid of the user's usersettings), or
        /// null where the user has none.
        /// </summary>
        public CultureInfo CRMLocalizedUserCultureInfo
        {
            get
            {
                QueryExpression query = new QueryExpression("usersettings");
                query.ColumnSet = new ColumnSet("uilanguageid");
                query.Criteria.AddCondition("systemuserid", ConditionOperator.Equal, (Guid)CrmCommunicator.Execute(new OrganizationRequest("WhoAmI")).Results["UserId"]);
                EntityCollection found = CrmCommunicator.RetrieveMultiple(query);
                if (found.Entities.Count == 0 || !found.Entities[0].Contains("uilanguageid"))
                {
                    return null;
                }
                return new CultureInfo(found.Entities[0].GetAttributeValue<int>("uilanguageid"));
            }
        }
    }
}
