using System.Reflection;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.Titan.Settings;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// The licence check of a connection: the key stored in the product's settings (licensekeyV2011),
    /// checked for the connection's organization. A key is signed and encrypted by the vendor, and
    /// the vendor's key to read it is not part of this build: no key passes, every check is refused.
    /// </summary>
    public partial class ManagedConnection
    {
        private LicenseResult checkedLicense;

        /// <summary>
        /// Forgets the last result, so that the next CheckLicense reads the stored key again.
        /// </summary>
        public void ResetLicense()
        {
            checkedLicense = null;
        }

        /// <summary>
        /// Checks the key stored for the product; the result is kept until ResetLicense.
        /// </summary>
        public LicenseResult CheckLicense(eProduct inProduct, Assembly inAssembly)
        {
            if (checkedLicense == null || checkedLicense.ProductName != inProduct.ToString())
            {
                SettingsEntity settings = SettingsEntity.RetrieveSettingsEntity(inProduct, eProductType.Server, this, false, false);
                checkedLicense = CheckLicense(inProduct, inAssembly, settings == null ? null : settings.GetValue("licensekeyV2011"));
            }
            return checkedLicense;
        }

        /// <summary>
        /// Checks a key for the product and this connection's organization.
        /// </summary>
        public LicenseResult CheckLicense(eProduct inProduct, Assembly inAssembly, string inLicenseKey)
        {
            LicenseResult result = new LicenseResult();
            result.ProductName = inProduct.ToString();
            result.LicenseRequestInfo.LicenseKey = inLicenseKey;
            result.LicenseRequestInfo.RequiredLicensedBU = InitParameters.OrganisationName;
            result.LicenseRequestInfo.RequiredLicensedBUFriendlyName = InitParameters.OrganisationFriendlyName;
            result.LicenseMessage = string.IsNullOrEmpty(inLicenseKey) ? "No license installed" : "License could not be decrypted";
            return result;
        }
    }
}
