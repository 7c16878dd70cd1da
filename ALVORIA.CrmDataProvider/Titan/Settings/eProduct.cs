namespace ALVORIA.CrmDataProvider.Titan.Settings
{
    /// <summary>
    /// The products a connection and a settings record are for. Several names stand for the
    /// DocumentsCorePack add-on (see SettingsEntity.ProductName).
    /// </summary>
    public enum eProduct
    {
        Undefined,
        DocumentsCorePack,
        DocumentsCorePackServer,
        DocumentProcessing,
        DocLocPrevCrm6,
        CRM_OUTLOOK_SYNC,
        WordMailMerge,
        TitanDocumentsCore,
        TapiThree,
        ActivityTools,
        GroupCalendar,
        AutoMerge,
        PowerSearch,
        Alerts,
        Dashboard,
        RecordCounter,
        Attach,
        SkypeContactCenter,
        SkypeIntegration,
        SmartBar,
        TitanGroupCalendar,
        TitanActivityTools,
        TitanAttachmentExtractor
    }

    /// <summary>
    /// The edition a program asks for; all editions of a product share its settings record.
    /// </summary>
    public enum eProductType
    {
        Product,
        Server,
        Professional,
        EVAL,
        MSCRM2013
    }
}
