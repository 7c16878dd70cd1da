namespace DocumentsCorePackServerConfig.Classes.Enums
{
    /// <summary>
    /// Where SharePoint keeps the documents; stored by name (SPSSaveMethod). No method chosen is
    /// Undefined, which the save check also calls Empty.
    /// </summary>
    public enum SpsSaveMethod
    {
        Undefined,
        Empty = Undefined,
        CrmIntegrated,
        Folders,
        Sites
    }
}
