namespace ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses.RuleDefinitions
{
    /// <summary>
    /// In which CRM client a ribbon button is shown: WEB and OUTLOOK are display rules on the
    /// client type (belmetix.dcp.DisplayRule.&lt;role&gt;); CRM has no rule, so every client shows it.
    /// </summary>
    public enum eDisplayRoles
    {
        WEB = 1,
        Web = WEB,
        OUTLOOK = 2,
        CRM = 3
    }
}
