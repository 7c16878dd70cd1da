using System;

namespace DocumentsCorePackServer
{
    /// <summary>
    /// The address of a CRM record's form, relative to the organization's address (crmServerUrl).
    /// </summary>
    public class EntityUrlHelper
    {
        public static readonly EntityUrlHelper Instance = new EntityUrlHelper();

        public string GetEntityUrl(int objectTypeCode, Guid id)
        {
            return "main.aspx?etc=" + objectTypeCode + "&id=" + Uri.EscapeDataString(id.ToString("B")) + "&pagetype=entityrecord";
        }
    }
}
