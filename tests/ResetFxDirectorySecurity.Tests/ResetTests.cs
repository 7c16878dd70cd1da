/*
 * Runs the ResetFxDirectorySecurity tool's entry point in-process against a CrmStandIn serving two
 * organizations, and checks the lines the tool writes to the console. Each test seeds both
 * organizations' settings records through Settings, which always appends the encrypted
 * directory-security account. It then calls Run with the tool's arguments: "sps" for the
 * SharePoint path, or none for the file-share path. The constructor points ManagedConnection at
 * the CRM, and each test gets a new CrmStandIn, so records from one test never reach the next.
 */
using System;
using System.IO;
using System.Linq;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.Plugins.NoSandbox.Common;
using Microsoft.Xrm.Sdk;
using ResetFxDirectorySecurity.UploadFileSvc;
using Tests;
using Xunit;

namespace ResetFxDirectorySecurity.Tests
{
    /// <summary>
    /// Runs the tool's Main against the CRM stand-in with two organizations: contoso with directory
    /// security on, fabrikam with it off. The connection is one per process, so these run one after the other.
    /// </summary>
    public class ResetTests : IDisposable
    {
        /// <summary>
        /// The comma-separated list names the organizations this CRM serves.
        /// </summary>
        readonly CrmStandIn crm = new CrmStandIn("contoso,fabrikam");

        public ResetTests()
        {
            // Only the server URL is set, with no organization; the expected output shows the tool
            // visiting both organizations in turn.
            ManagedConnection.Instance.InitParameters = new InitParameters { CrmServerUrl = crm.Url };
        }

        public void Dispose()
        {
            crm.Dispose();
        }

        /// <summary>
        /// The directory security account, encrypted with the config tool's key.
        /// </summary>
        static readonly string[] Account = { "DirSecUser", Encrypt("crmservice"), "DirSecDomain", Encrypt("DEMO.corp.local"), "DirSecPassword", Encrypt("secret") };

        static string Encrypt(string value)
        {
            return LicenseCryptography.Encrypt(value, "PASSWORD_PLACEHOLDER");
        }

        /// <summary>
        /// The organization's settings record with the keys and the account, as the config tool stores them.
        /// </summary>
        void Settings(string organization, params string[] keys)
        {
            // The account pairs are appended to every call's keys, so each organization's record
            // carries them.
            keys = keys.Concat(Account).ToArray();
            // Talks directly to one organization's endpoint by URL, since ManagedConnection names
            // no organization.
            using (CrmCommunicator service = new CrmCommunicator(new Uri(crm.Url + "/" + organization + "/XRMServices/2011/Organization.svc/web"), TimeSpan.FromMinutes(1)))
            {
                Entity settings = new Entity("alvoria_belmetix_settings");
                settings["alvoria_name"] = "DocumentsCorePack";
                settings["alvoria_producttype"] = "server";
                // The key records below point back to this record through its id.
                Guid id = service.Create(settings);
                // keys alternate name and value, so ("UseDirSec", "true") becomes one key record.
                for (int i = 0; i < keys.Length; i += 2)
                {
                    Entity key = new Entity("alvoria_belmetix_key");
                    key["alvoria_name"] = keys[i];
                    key["alvoria_keyvalue"] = keys[i + 1];
                    key["alvoria_belmetix_settingsid"] = new EntityReference("alvoria_belmetix_settings", id);
                    service.Create(key);
                }
            }
        }

        static string[] Run(params string[] args)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Console.Out is swapped for the run and restored in finally, so a Main that throws
            // does not leave later output captured.
            Console.SetOut(output);
            try
            {
                // The tool's Main is found through the assembly holding UploadFile and is invoked
                // with args as its single string[] argument.
                typeof(UploadFile).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            // Trim drops the trailing line break before the split, so the last entry is not empty.
            return output.ToString().Trim().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        [Fact]
        public void SpsInitiatesTheDefaultAndEachEntityFolderOfTheOrganizationsThatUseIt()
        {
            using (SharePointStandIn sharePoint = new SharePointStandIn())
            {
                // Authority is the host and port, the form stored as SPSserverName.
                string server = new Uri(sharePoint.Url).Authority;
                Settings("contoso", "SPSserverName", server, "UseSpsForDocuments", "true", "UseDirSec", "true", "SPSSaveMethod", "Folders",
                    "SPSDocumentsDefaultList", "Documents", "SPSFolderAccount", "Accounts", "SPSFolderContact", "Contacts");
                Settings("fabrikam", "SPSserverName", server, "UseSpsForDocuments", "false");

                // For contoso, the Contacts folder fails while Documents and Accounts are
                // initiated, as the two files below show. fabrikam, with UseSpsForDocuments false,
                // is skipped.
                Assert.Equal(new[] { "Resetting DocumentsCorePack SPS Directory Security", "Check organization: contoso", "Process contoso",
                    "Initiate Directory Contacts failed!!!", "Check organization: fabrikam", "Skipping fabrikam" }, Run("sps"));
                Assert.Equal(@"DEMO\crmservice=Full Control", File.ReadAllText(Path.Combine(sharePoint.Root, "Documents", ".spsecurity")).Trim());
                Assert.Equal(@"DEMO\crmservice=Full Control", File.ReadAllText(Path.Combine(sharePoint.Root, "Documents", "Accounts", ".spsecurity")).Trim());
            }
        }

        [Fact]
        public void WithoutArgumentsTheFileShareFoldersWaitForTheWindowsLogon()
        {
            Settings("contoso", "usefxfordocuments", "true", "UseDirSec", "true", "FxDocumentsDefaultFolder", Path.GetTempPath(), "FxFolderAccount", Path.GetTempPath());
            Settings("fabrikam", "usefxfordocuments", "false");

            // With no arguments, the tool takes the file-share path. Impersonating the account
            // fails here, so contoso is skipped after processing starts.
            Assert.Equal(new[] { "Resetting DocumentsCorePack FX Directory Security", "Check organization: contoso", "Process contoso",
                "Error impersonate! Skipping contoso", "Check organization: fabrikam", "Skipping fabrikam" }, Run());
        }
    }
}
