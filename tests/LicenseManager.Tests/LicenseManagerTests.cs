/*
 * Tests the licence manager form in-process against a CrmStandIn holding one settings record and
 * no licence. Organization is shared by all tests through IClassFixture: it points the single
 * ManagedConnection at that CRM and creates the record, and its Settings property reads the record
 * back fresh on each call. Run starts the form on the Windows Forms message loop while two 200 ms
 * timers work alongside it. One timer closes every modal dialog with OK and records its caption.
 * The other waits for the licence view to fill, runs the test's action, presses Close and ends the
 * loop after one minute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.CrmDataProvider.UserControls;
using ALVORIA.LicenseManager.Forms;
using Microsoft.Xrm.Sdk;
using Tests;
using Xunit;

namespace LicenseManager.Tests
{
    /// <summary>
    /// A CRM stand-in holding the DocumentsCorePack settings record (no licence installed); the
    /// connection's parameters name it, as the connection dialog shows them.
    /// </summary>
    public class Organization : IDisposable
    {
        public readonly CrmStandIn Crm = new CrmStandIn();

        public Organization()
        {
            // Set first, because the record below is created through ManagedConnection.Instance,
            // which these parameters point at Crm.
            ManagedConnection.Instance.InitParameters = new InitParameters { CrmServerUrl = Crm.Url, OrganisationName = Crm.Organization };
            Entity record = new Entity("alvoria_belmetix_settings");
            record["alvoria_name"] = "DocumentsCorePack";
            record["alvoria_producttype"] = "server";
            ManagedConnection.Instance.CrmCommunicator.Create(record);
        }

        public SettingsEntity Settings
        {
            // Retrieves the record anew on every get, so a caller sees values the program wrote
            // since the last read.
            get { return SettingsEntity.RetrieveSettingsEntity(eProduct.WordMailMerge, eProductType.Product, ManagedConnection.Instance, false, false); }
        }

        public void Dispose()
        {
            Crm.Dispose();
        }
    }

    public class LicenseManagerTests : IClassFixture<Organization>
    {
        readonly Organization organization;
        /// <summary>
        /// Captions of every modal dialog answered, in the order they appeared. xUnit builds a new
        /// instance for each test, so each test starts with an empty list.
        /// </summary>
        readonly List<string> dialogs = new List<string>();

        public LicenseManagerTests(Organization organization)
        {
            this.organization = organization;
        }

        /// <summary>
        /// Answers the dialogs the program opens as a user would: the product selector with the
        /// product, the others (connection dialog, message boxes) with OK; their captions are kept.
        /// </summary>
        Timer AnswerDialogs(eProduct product)
        {
            // A Windows Forms timer ticks on the UI thread, including while a modal dialog runs
            // its own loop, so it can reach the dialogs the program opens.
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                // ToList takes a snapshot first, since setting DialogResult closes a modal form
                // and can change Application.OpenForms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    dialogs.Add(form.Text);
                    // Only the product selector has a ListBox named products. For every other
                    // dialog the lookup yields null and only OK is set.
                    ListBox products = form.Controls.Find("products", true).FirstOrDefault() as ListBox;
                    if (products != null) products.SelectedItem = product;
                    form.DialogResult = DialogResult.OK;
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Runs the licence manager as its Main does; once it shows a licence, whenShown runs and
        /// Close is pressed, which must end the program within a minute. Returns the licence shown
        /// and the header.
        /// </summary>
        Tuple<LicenseResult, string> Run(string[] args, eProduct product, Action<FrmLicenseManager> whenShown)
        {
            Tuple<LicenseResult, string> shown = null;
            bool called = false;
            // This single deadline bounds the whole run: waiting for the licence and closing the
            // program both count against it.
            DateTime deadline = DateTime.Now.AddMinutes(1);
            FrmLicenseManager manager = new FrmLicenseManager(args);
            Timer answer = AnswerDialogs(product);
            // a timer of its own, as a timer does not tick again while its handler runs (whenShown can open dialogs)
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                ucLicenseInfo info = (ucLicenseInfo)manager.Controls.Find("ucLicenseInfo1", true)[0];
                // called makes the action run only once, because LicenseResult stays set and a
                // later tick can come before the form has closed.
                if (!called && info.LicenseResult != null)
                {
                    called = true;
                    // Runs before the result and header are read, so a licence installed by the
                    // action is the one returned.
                    whenShown(manager);
                    shown = Tuple.Create(info.LicenseResult, manager.Controls.Find("lblHeaderSystemLicense", true)[0].Text);
                    ((Button)manager.Controls.Find("btnClose", true)[0]).PerformClick();
                }
                // Ends the message loop even when no licence appears, so Application.Run returns
                // and the assertion below reports the failure.
                if (DateTime.Now > deadline) Application.ExitThread();
            };
            timer.Start();
            // Blocks until the form closes or ExitThread is called. Both timers tick on this
            // thread inside it.
            Application.Run(manager);
            timer.Dispose();
            answer.Dispose();
            // This checks only that the loop ended before the deadline. shown stays null if the
            // licence never appeared and ExitThread ended the run.
            Assert.True(DateTime.Now < deadline, "no licence shown, or Close did not end the program");
            return shown;
        }

        [Fact]
        public void DcpConnectsShowsTheRefusedSystemLicenseAndCloseEndsIt()
        {
            // With DCP, no product selector opens, so the Undefined product passed here is never
            // chosen.
            Tuple<LicenseResult, string> shown = Run(new[] { "DCP" }, eProduct.Undefined, delegate { });
            // Only the connection dialog opens, which shows the DCP code needs no product
            // selection.
            Assert.Equal(new[] { "Connect to CRM" }, dialogs);
            Assert.Equal("WordMailMerge", shown.Item1.ProductName);
            Assert.Equal(LicenseResult.eLicenseStates.LicenseError, shown.Item1.LicenseState);
            Assert.Equal("No license installed", shown.Item1.LicenseMessage);
            // The header ends with the port of the fixture's CRM.
            Assert.Equal("Current system information - dcp@127.0.0.1:" + organization.Crm.Port, shown.Item2);
        }

        [Fact]
        public void AnUnknownProductCodeAsksForTheProduct()
        {
            // The unknown code XY makes the program open the product selector before connecting;
            // the timer answers it with WordMailMerge.
            Tuple<LicenseResult, string> shown = Run(new[] { "XY" }, eProduct.WordMailMerge, delegate { });
            Assert.Equal(new[] { "Select the product", "Connect to CRM" }, dialogs);
            Assert.Equal("WordMailMerge", shown.Item1.ProductName);
        }

        [Fact]
        public void InstallWritesTheKeyAndThePerUserFlagAndShowsTheKeysCheck()
        {
            string file = Path.GetTempFileName();
            // One key, written in the registry-export form that the preview reads.
            File.WriteAllText(file, "\"key\"=\"AB12-CD34\"");
            // The preview offers Install for no key here (each is refused): the code behind the button is called.
            Tuple<LicenseResult, string> shown = Run(new[] { "DCP" }, eProduct.Undefined, delegate (FrmLicenseManager manager)
            {
                FrmLicenseFilePreview preview = new FrmLicenseFilePreview(file, organization.Settings);
                // InstallLicense is private, so it is reached by reflection and given the key
                // string the preview read from the file.
                typeof(FrmLicenseManager).GetMethod("InstallLicense", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(manager, new object[] { preview.LicenseInfoString });
            });
            SettingsEntity settings = organization.Settings;
            // The installed key is stored under licensekeyV2011, and IsPerUserLicense is written
            // as False.
            Assert.Equal("AB12-CD34", settings.GetValue("licensekeyV2011"));
            Assert.Equal("False", settings.GetValue("IsPerUserLicense"));
            Assert.Equal("AB12-CD34", shown.Item1.LicenseRequestInfo.LicenseKey);
            Assert.Equal("License could not be decrypted", shown.Item1.LicenseMessage);
            // Removes the key so the other tests, which share this Organization, still find no
            // licence installed.
            settings.DeleteValue("licensekeyV2011");
            File.Delete(file);
        }

        [Fact]
        public void ALicenceFileInEitherFormatIsPreviewedWithTheRefusedCheckOfItsKey()
        {
            // Set before any preview is built, because this test never starts the manager form.
            ALVORIA.LicenseManager.DebugSessionHost.Instance.DefaultManagedConnection = ManagedConnection.Instance;
            string file = Path.GetTempFileName();
            // Answers the warning boxes the preview raises while it is built; without this, each
            // modal box would wait for a user.
            Timer timer = AnswerDialogs(eProduct.Undefined);
            // The same key in two formats: an XML add element and a registry-export section.
            foreach (string content in new[] { "<add key=\"License\" value=\"AB12-CD34\" />", "[HKEY_LOCAL_MACHINE\\SOFTWARE\\License]\r\n\"key\"=\"AB12-CD34\"" })
            {
                File.WriteAllText(file, content);
                FrmLicenseFilePreview preview = new FrmLicenseFilePreview(file, organization.Settings);
                Assert.Equal("AB12-CD34", preview.LicenseInfoString);
                Assert.Equal("AB12-CD34", preview.SelectedLicense.LicenseRequestInfo.LicenseKey);
                Assert.Equal(LicenseResult.eLicenseStates.LicenseError, preview.SelectedLicense.LicenseState);
                preview.Dispose();
            }
            timer.Dispose();
            File.Delete(file);
            // the preview's warning on a key it cannot read, once per file
            Assert.Equal(2, dialogs.Count(d => d == "License Manager could not read license file"));
        }

        [Fact]
        public void AFileWithoutAKeyEndsThePreviewOnItsError()
        {
            ALVORIA.LicenseManager.DebugSessionHost.Instance.DefaultManagedConnection = ManagedConnection.Instance;
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "no licence in here");
            // A file with no key makes the constructor throw ArgumentOutOfRangeException instead
            // of showing the preview.
            Assert.Throws<ArgumentOutOfRangeException>(() => new FrmLicenseFilePreview(file, organization.Settings));
            File.Delete(file);
        }
    }
}
