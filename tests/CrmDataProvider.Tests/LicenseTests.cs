using System;
using System.Reflection;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.Titan.Settings;
using Microsoft.Xrm.Sdk;
using Tests;
using Xunit;

namespace CrmDataProvider.Tests
{
    [Collection("Logging")]
    public class LicenseTests : IDisposable
    {
        readonly CrmStandIn crm = new CrmStandIn();

        public void Dispose()
        {
            crm.Dispose();
        }

        [Fact]
        public void TheStoredKeyIsCheckedAndRefusedAsEveryPageTestsIt()
        {
            ManagedConnection connection = new ManagedConnection();
            connection.InitParameters = new InitParameters { CrmServerUrl = crm.Url, OrganisationName = crm.Organization };
            Entity record = new Entity("alvoria_belmetix_settings");
            record["alvoria_name"] = "DocumentsCorePack";
            record["alvoria_producttype"] = "server";
            connection.CrmCommunicator.Create(record);

            LicenseResult none = connection.CheckLicense(eProduct.DocumentsCorePack, Assembly.GetExecutingAssembly());
            Assert.Equal("No license installed", none.LicenseMessage);
            SettingsEntity.RetrieveSettingsEntity(eProduct.DocLocPrevCrm6, eProductType.Product, connection, false, false).SetValue("licensekeyV2011", "AAAA-BBBB-CCCC");
            Assert.Same(none, connection.CheckLicense(eProduct.DocumentsCorePack, Assembly.GetExecutingAssembly()));

            connection.ResetLicense();
            LicenseResult key = connection.CheckLicense(eProduct.DocumentsCorePack, Assembly.GetExecutingAssembly());
            Assert.Equal("License could not be decrypted", key.LicenseMessage);
            Assert.Equal("AAAA-BBBB-CCCC", key.LicenseRequestInfo.LicenseKey);
            Assert.Equal("dcp", key.LicenseRequestInfo.RequiredLicensedBU);
            foreach (LicenseResult result in new[] { none, key })
            {
                // DocumentSummary and SharepointLink refuse on Invalid or Denied, IFrameSubItemCount alerts on LicenseError.
                Assert.Equal(LicenseResult.eUserAccessStatus.Denied, result.UserAccessState);
                Assert.Equal(LicenseResult.eLicenseStates.LicenseError, result.LicenseState);
            }
        }
    }
}
