using System;

namespace ALVORIA.CrmDataProvider.Licensing
{
    /// <summary>
    /// What a licence check asks for: the key, and the organization (unique and friendly name) it
    /// must be granted for.
    /// </summary>
    [Serializable]
    public class LicenseRequiredInformation
    {
        public string LicenseKey { get; set; }

        public string RequiredLicensedBU { get; set; }

        public string RequiredLicensedBUFriendlyName { get; set; }
    }
}
