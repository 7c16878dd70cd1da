/*
 * Runs SettingsController.Save as the save button does and checks what it leaves behind: settings
 * entity values, the imported solutions, Web.config, created folders, and the event that reports
 * the result. Each test gets a fresh LoadedSettings with two accounts in CRM, account set for the
 * file explorer, and a temp documents folder. outcome records whichever of SettingsSaved,
 * SettingsNotSaved and SaveRequirementsNotFulfilled was raised last. Load and Save both run on a
 * thread of their own through Run.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.Plugins.NoSandbox.Common;
using DocumentsCorePackServerConfig.Controller;
using Microsoft.Xrm.Sdk;
using Tests;
using Xunit;

// SettingsController and AppContext are singletons of the process: the test classes take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DocumentsCorePackServerConfig.Tests
{
    /// <summary>
    /// Save, as the form's save button starts it, after the Load of LoadedSettings and with two accounts.
    /// </summary>
    public class SaveTests : IDisposable
    {
        /// <summary>
        /// Assigned inside Run's thread in the constructor, so it is not readonly; Dispose disposes
        /// it.
        /// </summary>
        LoadedSettings loaded;
        /// <summary>
        /// A documents folder unique to each test, removed in Dispose if Save created it.
        /// </summary>
        readonly string documents = Path.Combine(Path.GetTempPath(), "documents-" + Guid.NewGuid().ToString("N"));
        readonly Guid contoso;
        readonly SettingsController settings;
        string outcome;

        public SaveTests()
        {
            // The reset comes before the load, so LoadedSettings builds a new context instead of
            // reusing the previous test's one.
            AppContext.Reset();
            Run(delegate { loaded = new LoadedSettings(); });
            Entity account = new Entity("account");
            account["name"] = "Contoso";
            contoso = ManagedConnection.Instance.CrmCommunicator.Create(account);
            // The same Entity object is given a second name and created again, so CRM then holds
            // two accounts, as the folder test counts.
            account["name"] = "Fabrikam";
            ManagedConnection.Instance.CrmCommunicator.Create(account);
            settings = SettingsController.Instance;
            // Each handler overwrites outcome, so after a Save it holds the result that was
            // reported last.
            settings.SettingsSaved += delegate { outcome = "saved"; };
            settings.SettingsNotSaved += delegate (object sender, Controller.ErrorEventArgs e) { outcome = "not saved: " + e.Message; };
            settings.SaveRequirementsNotFulfilled += delegate (object sender, ListErrorEventArgs e) { outcome = e.Message; };
            // Without this default folder, Save reports a missing requirement, as
            // ASaveWithoutTheDefaultFolder shows.
            settings.FileExplorerDocumentsEntities.Add("account");
            settings.FileExplorerDocumentsDefaultFolder = documents;
        }

        public void Dispose()
        {
            AppContext.Reset();
            loaded.Dispose();
            if (Directory.Exists(documents)) Directory.Delete(documents, true);
        }

        /// <summary>
        /// On a thread of its own, as the form starts Load and Save (a large answer of CRM is read by
        /// the thread pool, which the test's own thread would wait for).
        /// </summary>
        static void Run(System.Threading.ThreadStart job)
        {
            // Join blocks the calling thread until the job ends, so results can be checked
            // straight after Run.
            System.Threading.Thread thread = new System.Threading.Thread(job);
            thread.Start();
            thread.Join();
        }

        string Setting(string key)
        {
            // Reads from the Server product type's settings entity, where Save writes.
            return SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePackServer, eProductType.Server, ManagedConnection.Instance, false, false).GetValue(key);
        }

        [Fact]
        public void SaveStoresTheSettingsAndImportsTheConfigurationSolution()
        {
            settings.PrintInWordButtonEntities.AddRange(new[] { "account", "contact" });
            // Plugin use with an account, so Save stores the account and registers the plugin
            // steps checked below.
            settings.UsePlugin = true;
            settings.PluginUser = "crmservice";
            settings.PluginPassword = "Secret#1";
            settings.PluginDomain = "DEMO";
            // Debug is flipped, so the Web.config check below can only pass if Save wrote the new
            // value.
            settings.Debug = !settings.Debug;
            settings.OverwriteCrmMailMerge = true;
            Run(settings.Save);

            Assert.Equal("saved", outcome);
            Assert.Equal(documents, Setting("FxDocumentsDefaultFolder"));
            // The password is stored encrypted; decrypting it with LicenseCryptography and the
            // given key must give back the value that was set.
            Assert.Equal("Secret#1", LicenseCryptography.Decrypt(Setting("PluginPassword"), "ALVORIA.Plugins.NoSandbox.Common"));
            XmlDocument customizations = new XmlDocument();
            using (ZipArchive solution = ZipFile.OpenRead(Path.Combine(loaded.Crm.DataFolder, "dcp", "solutions", "DocumentsCorePackServerConfig.zip")))
                customizations.Load(solution.GetEntry("customizations.xml").Open());
            // Account and contact are in PrintInWordButtonEntities, so contact's grid button must
            // be in the imported customizations.
            Assert.NotNull(customizations.SelectSingleNode("//Entity[Name='contact']//Button[@Id='belmetix.dcp.grid.printinword.contact']"));
            Assert.NotNull(customizations.SelectSingleNode("//Entity[Name='account']//NavBarItem[@Id='alvoria_navFileExplorer2011']"));
            Assert.NotNull(customizations.SelectSingleNode("//SdkMessageProcessingStep[PluginTypeName='ALVORIA.Plugins.NoSandbox.DirectoryCreatePlugin' and PrimaryObjectTypeCode='account']"));
            // OverwriteCrmMailMerge makes Save import the mail merge solution as a second zip.
            Assert.True(File.Exists(Path.Combine(loaded.Crm.DataFolder, "dcp", "solutions", "DocumentsCorePackServerMailMerge.zip")));
            // Web.config writes a bool in lower case, so true is checked as "true".
            Assert.Contains("<add key=\"debug\" value=\"" + settings.Debug.ToString().ToLower() + "\" />", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web.config")));
        }

        [Fact]
        public void CreateAllFoldersMakesAFolderWithItsSubfoldersPerRecord()
        {
            settings.CreateAllFolders = true;
            Run(settings.Save);

            Assert.Equal("saved", outcome);
            // Each record's folder is its name followed by its id in upper-case braces, and it has
            // an Invoices subfolder.
            Assert.True(Directory.Exists(Path.Combine(documents, "Contoso" + contoso.ToString("B").ToUpper(), "Invoices")));
            // Two accounts give exactly two folders under the documents folder.
            Assert.Equal(2, Directory.GetDirectories(documents).Length);
        }

        [Fact]
        public void ASaveWithoutTheDefaultFolderReportsTheRequirementAndStoresNothing()
        {
            settings.FileExplorerDocumentsDefaultFolder = "";
            Run(settings.Save);

            // The missing requirement is reported as a line in SaveRequirementsNotFulfilled's
            // message.
            Assert.Contains(" - FileExplorer Documents Default Folder", outcome);
            // The stored folder is still the one LoadedSettings found, which shows that nothing
            // was written.
            Assert.Equal("/srv/documents/", Setting("FxDocumentsDefaultFolder"));
        }

        [Fact]
        public void ASecondSaveWithoutAChangeOnlySaysSaved()
        {
            // Counted separately from outcome, which would look the same after one Save or two.
            int saved = 0;
            settings.SettingsSaved += delegate { saved++; };
            Run(settings.Save);
            Run(settings.Save);

            // A second Save with nothing changed still raises SettingsSaved.
            Assert.Equal(2, saved);
        }

        [Fact]
        public void AnXmlSettingChangedInPlaceAfterTheLoadIsSaved()
        {
            // The loaded XmlDocument is changed in place, with no setter called. Save must still
            // notice the change and store it.
            XmlDocument lineItemCount = settings.LineItemCountSettings;
            lineItemCount.AppendChild(lineItemCount.CreateElement("LineItemCount"));
            Run(settings.Save);

            Assert.Equal("saved", outcome);
            Assert.Equal("<LineItemCount />", Setting("LineItemCountXML"));
        }

        [Fact]
        public void DirectorySecurityOnTheFileShareStopsWhereTheWindowsLogonFails()
        {
            // Directory security makes Save log on with this Windows account. On this host the
            // logon fails, so Save reports it through SettingsNotSaved.
            settings.UseDirectorySecurity = true;
            settings.DirectorySecurityUser = "crmservice";
            settings.DirectorySecurityPassword = "Secret#2";
            settings.DirectorySecurityDomain = "DEMO";
            Run(settings.Save);

            Assert.Equal("not saved: Impersonation failed", outcome);
        }
    }
}
