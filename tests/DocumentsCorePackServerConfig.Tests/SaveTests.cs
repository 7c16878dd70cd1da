using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.Plugins.NoSandbox.Common;
using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.Controller;
using Microsoft.Xrm.Sdk;
using Tests;
using Xunit;
using AppContext = ___codefort.AppContext;

// SettingsController and AppContext are singletons of the process: the test classes take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DocumentsCorePackServerConfig.Tests
{
    /// <summary>
    /// Save, as the form's save button starts it, after a Load from a CRM stand-in with two accounts.
    /// </summary>
    public class SaveTests : IDisposable
    {
        readonly CrmStandIn crm = new CrmStandIn();
        readonly string documents = Path.Combine(Path.GetTempPath(), "documents-" + Guid.NewGuid().ToString("N"));
        readonly Guid contoso;
        readonly SettingsController settings;
        string outcome;

        public SaveTests()
        {
            AppContext.Reset();
            AppContext context = AppContext.Instance;
            ManagedConnection.Instance.InitParameters = new InitParameters { CrmServerUrl = crm.Url, OrganisationName = crm.Organization };
            Entity record = new Entity("alvoria_belmetix_settings");
            record["alvoria_name"] = "DocumentsCorePack";
            record["alvoria_producttype"] = "server";
            ManagedConnection.Instance.CrmCommunicator.Create(record);
            Entity template = new Entity("alvoria_belmetix_dcptemplates");
            template["alvoria_name"] = "Welcome";
            ManagedConnection.Instance.CrmCommunicator.Create(template);
            Entity account = new Entity("account");
            account["name"] = "Contoso";
            contoso = ManagedConnection.Instance.CrmCommunicator.Create(account);
            account["name"] = "Fabrikam";
            ManagedConnection.Instance.CrmCommunicator.Create(account);
            settings = SettingsController.Instance;
            Run(settings.Load);
            settings.SettingsSaved += delegate { outcome = "saved"; };
            settings.SettingsNotSaved += delegate (object sender, ___codefort.ErrorEventArgs e) { outcome = "not saved: " + e.Message; };
            settings.SaveRequirementsNotFulfilled += delegate (object sender, ListErrorEventArgs e) { outcome = e.Message; };
            settings.UseFxForDocuments = true;
            settings.FileExplorerDocumentsEntities.Add("account");
        }

        public void Dispose()
        {
            AppContext.Reset();
            crm.Dispose();
            if (Directory.Exists(documents)) Directory.Delete(documents, true);
        }

        /// <summary>
        /// On a thread of its own, as the form starts Load and Save (a large answer of CRM is read by
        /// the thread pool, which the test's own thread would wait for).
        /// </summary>
        static void Run(System.Threading.ThreadStart job)
        {
            System.Threading.Thread thread = new System.Threading.Thread(job);
            thread.Start();
            thread.Join();
        }

        string Setting(string key)
        {
            return SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePackServer, eProductType.Server, ManagedConnection.Instance, false, false).GetValue(key);
        }

        [Fact]
        public void SaveStoresTheSettingsAndImportsTheConfigurationSolution()
        {
            settings.FileExplorerDocumentsDefaultFolder = documents;
            settings.PrintInWordButtonEntities.AddRange(new[] { "account", "contact" });
            settings.UsePlugin = true;
            settings.PluginUser = "crmservice";
            settings.PluginPassword = "Secret#1";
            settings.PluginDomain = "DEMO";
            settings.Debug = !settings.Debug;
            settings.OverwriteCrmMailMerge = true;
            Run(settings.Save);

            Assert.Equal("saved", outcome);
            Assert.Equal(documents, Setting("FxDocumentsDefaultFolder"));
            Assert.Equal("Secret#1", LicenseCryptography.Decrypt(Setting("PluginPassword"), "ALVORIA.Plugins.NoSandbox.Common"));
            XmlDocument customizations = new XmlDocument();
            using (ZipArchive solution = ZipFile.OpenRead(Path.Combine(crm.DataFolder, "dcp", "solutions", "DocumentsCorePackServerConfig.zip")))
                customizations.Load(solution.GetEntry("customizations.xml").Open());
            Assert.NotNull(customizations.SelectSingleNode("//Entity[Name='contact']//Button[@Id='belmetix.dcp.grid.printinword.contact']"));
            Assert.NotNull(customizations.SelectSingleNode("//Entity[Name='account']//NavBarItem[@Id='alvoria_navFileExplorer2011']"));
            Assert.NotNull(customizations.SelectSingleNode("//SdkMessageProcessingStep[PluginTypeName='ALVORIA.Plugins.NoSandbox.DirectoryCreatePlugin' and PrimaryObjectTypeCode='account']"));
            Assert.True(File.Exists(Path.Combine(crm.DataFolder, "dcp", "solutions", "DocumentsCorePackServerMailMerge.zip")));
            Assert.Contains("<add key=\"debug\" value=\"" + settings.Debug.ToString().ToLower() + "\" />", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web.config")));
        }

        [Fact]
        public void CreateAllFoldersMakesAFolderWithItsSubfoldersPerRecord()
        {
            settings.FileExplorerDocumentsDefaultFolder = documents;
            settings.SubFolderSettings.Add(new EntitySubfolderSetting("account", new System.Collections.Generic.List<string> { "Contracts" }));
            settings.CreateAllFolders = true;
            Run(settings.Save);

            Assert.Equal("saved", outcome);
            Assert.True(Directory.Exists(Path.Combine(documents, "Contoso" + contoso.ToString("B").ToUpper(), "Contracts")));
            Assert.Equal(2, Directory.GetDirectories(documents).Length);
        }

        [Fact]
        public void ASaveWithoutTheDefaultFolderReportsTheRequirementAndStoresNothing()
        {
            Run(settings.Save);

            Assert.Contains(" - FileExplorer Documents Default Folder", outcome);
            Assert.Null(Setting("UseFXforDocuments"));
        }

        [Fact]
        public void DirectorySecurityOnTheFileShareStopsWhereTheWindowsLogonFails()
        {
            settings.FileExplorerDocumentsDefaultFolder = documents;
            settings.UseDirectorySecurity = true;
            settings.DirectorySecurityUser = "crmservice";
            settings.DirectorySecurityPassword = "Secret#2";
            settings.DirectorySecurityDomain = "DEMO";
            Run(settings.Save);

            Assert.Equal("not saved: Impersonation failed", outcome);
        }
    }
}
