using System;

namespace ALVORIA.CrmDataProvider.Licensing
{
    /// <summary>
    /// The outcome of a licence check (ManagedConnection.CheckLicense): the state of the licence, the
    /// user's access, its type and message, and what the check asked for. A new result is the refused
    /// one, so a page that could not check goes on refused. It is kept in the session (lrat).
    /// </summary>
    [Serializable]
    public class LicenseResult
    {
        public enum eLicenseStates
        {
            OK,
            TakenOut,
            NoValidLicense,
            DecryptionProblemsWithValidSignature,
            Invalid,
            LicenseError
        }

        public enum eUserAccessStatus
        {
            Denied,
            NoAccess
        }

        public enum eLicenseType
        {
            Undefined,
            PerUser,
            perUserLicense,
            Device,
            annualDeviceLicense
        }

        public LicenseResult()
        {
            LicenseState = eLicenseStates.LicenseError;
            UserAccessState = eUserAccessStatus.Denied;
            LicenseMessage = "License not checked";
            GrantedLicensedBU = string.Empty;
            LicenseRequestInfo = new LicenseRequiredInformation();
        }

        public eLicenseStates LicenseState { get; set; }

        public eUserAccessStatus UserAccessState { get; set; }

        public eLicenseType LicenseType { get; set; }

        public string LicenseMessage { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// The organization the licence is granted for.
        /// </summary>
        public string GrantedLicensedBU { get; set; }

        public LicenseRequiredInformation LicenseRequestInfo { get; set; }
    }
}
