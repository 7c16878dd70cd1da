using System;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// Replaces the CRM's own Mail Merge by the product's document creation.
    /// </summary>
    public static class CrmMailMergeOverwriter
    {
        /// <summary>
        /// Hiding the CRM's Mail Merge buttons is a ribbon customization of the configuration
        /// solution that is not written yet; until it is, the save says so.
        /// </summary>
        public static void Overwrite(ManagedConnection inConnection)
        {
            throw new NotSupportedException("Disabling the CRM Mail Merge needs the ribbon customization of the configuration solution, which is not available yet.");
        }
    }
}
