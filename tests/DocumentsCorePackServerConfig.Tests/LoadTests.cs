using System;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.Forms;
using Microsoft.Xrm.Sdk;
using Tests;
using Xunit;

namespace DocumentsCorePackServerConfig.Tests
{
    /// <summary>
    /// Loads the settings once from a CRM stand-in that holds some, as the tool does at its start.
    /// </summary>
    public class LoadedSettings : IDisposable
    {
        public readonly CrmStandIn Crm = new CrmStandIn();
        public string Error;

        public LoadedSettings()
        {
            // keys in the cases the plug-in and the save write them
            SettingsEntity settings = Organization(Crm);
            settings.SetValue("UseFXforDocuments", "true");
            settings.SetValue("FxDocumentsDefaultFolder", "/srv/documents/");
            settings.SetValue("printinwordbuttonname", "Create Word Document");
            settings.SetValue("AdditionalEntities", "account,contact");
            settings.SetValue("subfolderaccount", "Contracts;Invoices;");
            settings.SetValue("SPSNewFolderForEachRowcontact", "false");

            SettingsController.Instance.SettingsNotLoaded += delegate (object sender, Controller.ErrorEventArgs e) { Error = e.Message; };
            SettingsController.Instance.Load();
        }

        /// <summary>
        /// Points the tool at the stand-in, whose organization gets the product's settings record
        /// and a template; returns the settings.
        /// </summary>
        public static SettingsEntity Organization(CrmStandIn crm)
        {
            AppContext context = AppContext.Instance;
            ManagedConnection.Instance.InitParameters = new InitParameters { CrmServerUrl = crm.Url, OrganisationName = crm.Organization };
            Entity record = new Entity("alvoria_belmetix_settings");
            record["alvoria_name"] = "DocumentsCorePack";
            record["alvoria_producttype"] = "server";
            ManagedConnection.Instance.CrmCommunicator.Create(record);
            Entity template = new Entity("alvoria_belmetix_dcptemplates");
            template["alvoria_name"] = "Welcome";
            ManagedConnection.Instance.CrmCommunicator.Create(template);
            return SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePackServer, eProductType.Professional, ManagedConnection.Instance, false, false);
        }

        public void Dispose()
        {
            Crm.Dispose();
        }
    }

    [Collection("Config tool")]
    public class LoadTests
    {
        readonly LoadedSettings loaded;

        public LoadTests(LoadedSettings loaded)
        {
            this.loaded = loaded;
        }

        [Fact]
        public void LoadFillsTheControllerFromTheStoredSettings()
        {
            Assert.Null(loaded.Error);
            SettingsController settings = SettingsController.Instance;
            Assert.True(settings.UseFxForDocuments);
            Assert.Equal("/srv/documents/", settings.FileExplorerDocumentsDefaultFolder);
            Assert.Equal(new[] { "account", "contact" }, settings.AdditionalEntities);
            Assert.Equal(new[] { "Contracts", "Invoices" }, settings.SubFolderSettings.Find(s => s.EntityName == "account").SubfolderList);
            Assert.Equal("Open Document", settings.OpenDocumentButtonName);
            // settings written under one key case are read under another
            Assert.Equal("Create Word Document", settings.PrintInWordButtonName);
            Assert.Contains("contact", settings.SpsNewFolderForEntitiesNotSelected);
            Assert.DoesNotContain("contact", settings.SpsNewFolderForEntitiesDefault);
            Assert.False(settings.HasChanged);
        }
    }

    /// <summary>
    /// With nothing listening at the CRM address the load fails; the tool says so and closes its window.
    /// </summary>
    public class FailedLoadTests : IDisposable
    {
        public FailedLoadTests()
        {
            AppContext.Reset();
            // no idle timer of the CRM address's connections, as CrmStandIn's
            System.Net.ServicePointManager.MaxServicePointIdleTime = System.Threading.Timeout.Infinite;
        }

        public void Dispose()
        {
            AppContext.Reset();
            // the cancelled timeout timers of its requests dropped now, as CrmStandIn's
            System.Threading.Tasks.Task.Delay(1).Wait();
        }

        [Fact]
        public void TheWindowClosesAfterAFailedLoad()
        {
            AppContext context = AppContext.Instance;
            ManagedConnection.Instance.InitParameters = new InitParameters { CrmServerUrl = "http://127.0.0.1:" + AspNetHost.FreePort(), OrganisationName = "dcp" };
            string error = null;
            SettingsController.Instance.SettingsNotLoaded += delegate (object sender, Controller.ErrorEventArgs e) { error = e.Message; };
            SettingsController.Instance.Load();
            Assert.NotNull(error);

            // as Program.Main does
            WindowsFormsSynchronizationContext.AutoInstall = false;
            using (MainForm form = new MainForm())
            {
                FormClosingEventArgs closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
                SharePointTests.Call(form, "OnFormClosing", form, closing);
                Assert.False(closing.Cancel);
            }
        }
    }
}
