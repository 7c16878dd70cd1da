using System;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses.RuleDefinitions
{
    /// <summary>
    /// When a ribbon button is enabled. Each role is one enable rule of the entity's ribbon
    /// (belmetix.dcp.EnableRule.&lt;role&gt;) that the button's command requires; CRM enables the
    /// button only when all of them hold.
    /// </summary>
    [Flags]
    public enum eEnableRoles
    {
        /// <summary>at least one record is selected in the grid</summary>
        AtLeastOne = 1,
        /// <summary>the user may read the record, whoever owns it (a user or the organization)</summary>
        OrganizationOwned = 2,
        /// <summary>not in the mobile client, which cannot open documents</summary>
        MobileExpress = 4
    }
}
