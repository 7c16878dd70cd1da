namespace ALVORIA.CrmDataProvider.Licensing
{
    /// <summary>
    /// The type of licence a key grants (per user, per device, ...). The type is read from the key
    /// once it is decrypted, and the vendor's key to decrypt one is not part of this build (see
    /// ManagedConnection.CheckLicense): the type of no key can be read, each is Undefined.
    /// </summary>
    public static class LicenseTypeResolver
    {
        public static LicenseResult.eLicenseType LicenseTypeFromLicensekey(LicenseRequiredInformation inInformation)
        {
            return LicenseResult.eLicenseType.Undefined;
        }
    }
}
