/*
 * Calls each web method of Security with a DirectoryMaster whose user name, password and domain
 * are encrypted with LicenseCryptography.Encrypt, and checks the shared outcome through
 * FailsAfterDecrypting. That helper gives Debugger a new log folder, runs the call and compares
 * its return value. It then reads the single debug log to confirm the account was decrypted back
 * to plain text, that the impersonation finished with False, and that the target folder was never
 * created. The failure value differs by method: a bool false for some, the string "false" for
 * others.
 */
using System;
using System.IO;
using System.Linq;
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.Plugins.NoSandbox.Common;
using Xunit;

namespace DCPSecurityService.Tests
{
    /// <summary>
    /// Each web method first decrypts the directory-security account as the config tool stored it
    /// and logs on as it. That Windows logon is missing here, so each returns its failure value.
    /// </summary>
    public class SecurityTests
    {
        /// <summary>
        /// One folder path shared by all tests and never created, so each test can assert that it
        /// still doesn't exist.
        /// </summary>
        static readonly string Folder = Path.Combine(Path.GetTempPath(), "fx-" + Guid.NewGuid().ToString("N"));

        static void FailsAfterDecrypting(object expected, Func<Security, Security.DirectoryMaster, object> call)
        {
            // encrypted with the config tool's key (AppContext.Password)
            Security.DirectoryMaster master = new Security.DirectoryMaster();
            // All three fields are encrypted with the same key string; the decrypted values in the
            // log below show that the service reverses it.
            master.UserName = LicenseCryptography.Encrypt("fxadmin", "PASSWORD_PLACEHOLDER");
            master.Password = LicenseCryptography.Encrypt("S3cret!", "PASSWORD_PLACEHOLDER");
            master.Domain = LicenseCryptography.Encrypt("CONTOSO", "PASSWORD_PLACEHOLDER");
            Security service = new Security();
            // A fresh log folder for each call, so Single below finds only this call's log.
            Debugger.DebugFolderLocation = Path.Combine(Path.GetTempPath(), "dcpsec-" + Guid.NewGuid().ToString("N"));

            // Compared as objects, so a boxed false and the string "false" don't match each other.
            Assert.Equal(expected, call(service, master));
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(Debugger.DebugFolderLocation, "log"), "debug_*.log").Single());
            Assert.Contains("Impersonate dirSecUser: fxadmin|", log);
            Assert.Contains("Impersonate dirSecDomain: CONTOSO|", log);
            Assert.Contains("FINISH Impersonate(finished with False)", log);
            Assert.False(Directory.Exists(Folder));
        }

        [Fact]
        public void SetSecurityForFolder()
        {
            FailsAfterDecrypting(false, (s, m) => s.SetSecurityForFolder(Folder, @"CONTOSO\jdoe", Security.AccessType.Modify, m));
        }

        [Fact]
        public void CreateFXDirectory()
        {
            FailsAfterDecrypting("false", (s, m) => s.CreateFXDirectory(Folder, "Contoso{0A1B}", "{0A1B}", @"CONTOSO\jdoe", m));
        }

        [Fact]
        public void InitiateDirectory()
        {
            FailsAfterDecrypting(false, (s, m) => s.InitiateDirectory(Folder, @"CONTOSO\fxadmin", m));
        }

        [Fact]
        public void FindFXDirectory()
        {
            FailsAfterDecrypting("false", (s, m) => s.FindFXDirectory(Folder + @"\Contoso{0A1B}\offer.docx", @"CONTOSO\jdoe", m));
        }
    }
}
