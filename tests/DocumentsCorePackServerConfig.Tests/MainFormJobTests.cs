/*
 * Tests the main form's jobs through the calls their handlers make: template import and export,
 * document summary building from the entity tree, saving Word and advanced buttons into the
 * solution, the template filter dialog and the metadata cache. ConfigToolCollection gives every
 * class in the "Config tool" collection a single LoadedSettings, so all of them share one CRM and
 * one Load. What a test adds to SettingsController or AppContext therefore stays for later tests.
 * Private MainForm methods are reached with SharePointTests.Call on an instance made without
 * running its constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using DocumentsCorePackServerConfig.Classes;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.MetaData;
using DocumentFormat.OpenXml.Packaging;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.Forms;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Xunit;

namespace DocumentsCorePackServerConfig.Tests
{
    /// <summary>
    /// The tests of the tool share its singletons, so they share one CRM stand-in and one load.
    /// </summary>
    [CollectionDefinition("Config tool")]
    public class ConfigToolCollection : ICollectionFixture<LoadedSettings>
    {
    }

    /// <summary>
    /// The jobs of the main form's template, document summary, button and cache controls, through
    /// the calls their handlers make.
    /// </summary>
    [Collection("Config tool")]
    public class MainFormJobTests
    {
        /// <summary>
        /// Gives the tests the CRM's data folder and organization, where saved solutions are
        /// written.
        /// </summary>
        readonly LoadedSettings loaded;
        /// <summary>
        /// A folder name unique to each test instance; only the template test creates it and
        /// deletes it again.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "dcpconfig-" + Guid.NewGuid().ToString("N"));

        public MainFormJobTests(LoadedSettings loaded)
        {
            this.loaded = loaded;
            // as the tool's Main: CRM is called on the thread of the forms
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        /// <summary>
        /// Writes a minimal Word document with an empty body, creating its folder if needed. The
        /// given entity type goes into the Category package property, and the path is returned.
        /// </summary>
        static string Template(string path, string entityType)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (WordprocessingDocument document = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                document.AddMainDocumentPart().Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new DocumentFormat.OpenXml.Wordprocessing.Body());
                document.PackageProperties.Category = entityType;
            }
            return path;
        }

        [Fact]
        public void ImportedTemplatesAreListedWhenBrokenAndExportedUnderTheirGroup()
        {
            string good = Template(Path.Combine(folder, "Letters", "Welcome.docx"), "account");
            string broken = Path.Combine(folder, "Letters", "Broken.docx");
            // Plain text under a .docx name, so the import cannot open it as a Word package.
            File.WriteAllText(broken, "no Word document");
            Dictionary<string, string> failed = null;
            EventHandler<FailedTemplatesEventArgs> handler = delegate (object sender, FailedTemplatesEventArgs e) { failed = e.FailedTemplates; };
            SettingsController.Instance.TemplateImportFailed += handler;
            try
            {
                // The paths follow "files" in one string, each in quotes, so spaces in the temp
                // path stay part of a single path.
                SettingsController.Instance.ImportTemplates("files \"" + good + "\" \"" + broken + "\"");
            }
            finally
            {
                // Removed in finally so the shared singleton keeps no handler from this test.
                SettingsController.Instance.TemplateImportFailed -= handler;
            }
            // Only the broken file is reported. If the event were never raised, failed would stay
            // null and this line would throw.
            Assert.Equal(new[] { broken }, failed.Keys);

            // The export keeps the folder each template came from, so Welcome.docx comes back
            // under Letters.
            SettingsController.Instance.ExportTemplates(Path.Combine(folder, "export"));
            Assert.Equal(File.ReadAllBytes(good), File.ReadAllBytes(Path.Combine(folder, "export", "Letters", "Welcome.docx")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TheDocumentSummaryOfAnEntityHoldsAFetchPairPerCheckedRelationship()
        {
            // GetUninitializedObject makes a MainForm without running its constructor, so no
            // window is created. SuppressFinalize keeps the finalizer from running on the
            // half-made object.
            MainForm form = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
            GC.SuppressFinalize(form);
            TreeView tree = new TreeView();
            // LoadEntityTree fills the given tree from the CRM's metadata, with nodes keyed by
            // entity name.
            SharePointTests.Call(form, "LoadEntityTree", tree);
            TreeNode account = tree.Nodes["account"];
            // Every relationship is checked, so each one should produce an Entity with its fetch
            // pair.
            foreach (TreeNode relationship in account.Nodes)
                relationship.Checked = true;
            XmlDocument summary = (XmlDocument)SharePointTests.Call(form, "BuildDocumentSummary", account.Tag, account.Nodes);

            // The summary names the entity's primary key, accountid for account.
            Assert.Equal("accountid", summary.DocumentElement.GetAttribute("PrimaryKey"));
            XmlNodeList entities = summary.SelectNodes("/DocumentSummary/Entity");
            Assert.Equal(new[] { "contact", "opportunity" }, new[] { ((XmlElement)entities[0]).GetAttribute("Name"), ((XmlElement)entities[1]).GetAttribute("Name") });
            // Index 1 is opportunity, and its CountFetch counts under the alias count.
            Assert.Contains("alias='count'", entities[1].SelectSingleNode("CountFetch").InnerText);
            // An account and a contact linked by parentcustomerid; contact's DataFetch with [GUID]
            // set to the account id must then return that contact.
            Entity company = new Entity("account");
            company["name"] = "Contoso";
            Guid id = ManagedConnection.Instance.CrmCommunicator.Create(company);
            Entity person = new Entity("contact");
            person["fullname"] = "Jane Doe";
            person["parentcustomerid"] = new EntityReference("account", id);
            ManagedConnection.Instance.CrmCommunicator.Create(person);
            Assert.Contains("Jane Doe", ManagedConnection.Instance.CrmCommunicator.Fetch(entities[0].SelectSingleNode("DataFetch").InnerText.Replace("[GUID]", id.ToString())));
        }

        [Fact]
        public void PrintInWordLabelsAndAdvancedButtonsAreInTheSavedSolution()
        {
            SettingsController settings = SettingsController.Instance;
            // Account is entered in each button list, and an advanced button with its script and
            // function is added for it.
            settings.FileExplorerDocumentsEntities.Add("account");
            settings.PrintInWordButtonEntities.Add("account");
            settings.AdvancedButtonSettings.Add(new KeyValuePair<string, AdvancedButtonSettings2>("account", new AdvancedButtonSettings2("Send Offer", "new_offer.js", "sendOffer")));
            // The key ends in a wildcard. After the labels are saved to memory and loaded into the
            // controller, the account's grid button is expected to carry the label text.
            settings.Frse.AddOrReplaceLabels(new Dictionary<string, string> { { "belmetix.dcp.grid.printinword.*", "Word Grid" } });
            settings.Frse.SaveXmlToMemory();
            settings.Frse.LoadXmlIntoController();
            // error stays null unless Save raises SettingsNotSaved, so the Null check means Save
            // did not report a failure.
            string error = null;
            EventHandler<Controller.ErrorEventArgs> notSaved = delegate (object sender, Controller.ErrorEventArgs e) { error = e.Message; };
            settings.SettingsNotSaved += notSaved;
            try
            {
                settings.Save();
            }
            finally
            {
                settings.SettingsNotSaved -= notSaved;
            }
            Assert.Null(error);

            string customizations = "";
            // Every solution zip in the organization's folder is read and its customizations.xml
            // joined, so the check does not depend on the zip's file name.
            foreach (string file in Directory.GetFiles(Path.Combine(loaded.Crm.DataFolder, loaded.Crm.Organization, "solutions")))
                using (ZipArchive zip = ZipFile.OpenRead(file))
                using (StreamReader reader = new StreamReader(zip.GetEntry("customizations.xml").Open()))
                    customizations += reader.ReadToEnd();
            Assert.Contains("Id=\"belmetix.dcp.form.printinword.account\"", customizations);
            Assert.Contains("<LocLabel Id=\"belmetix.dcp.grid.printinword.account.LabelText\"><Titles><Title languagecode=\"1033\" description=\"Word Grid\"", customizations);
            Assert.Contains("FunctionName=\"sendOffer\"", customizations);
        }

        [Fact]
        public void ATemplateFilterIsStoredForTheEntityTickedInTheSourceGrid()
        {
            // the source grid as the main form's designer makes it and LoadForm fills it
            DataGridView source = new DataGridView();
            // The columns have the names LoadForm uses: entity, the select box and schema name.
            // The row's Tag holds the entity's metadata.
            source.Columns.Add("clmEntity", "Entity");
            source.Columns.Add(new DataGridViewCheckBoxColumn { Name = "clmSelect" });
            source.Columns.Add("clmSchemaName", "Schema name");
            EntityMetadata account = AppContext.Instance.CrmMetadata["account"];
            source.Rows[source.Rows.Add("Account", true, account.SchemaName)].Tag = account;
            // a stored value without separators
            AppContext.Instance.PropertyServer.SetValue("AdditionalOpenTemplateFiltercontact", "Contact");

            using (TemplateFilterForm form = new TemplateFilterForm(source))
            {
                form.Show();
                DataGridView list = (DataGridView)form.Controls.Find("dwEntityList", true)[0];
                // The second cell of the account row takes the field City, which the form stores
                // once Save All is clicked.
                list.Rows[0].Cells[1].Value = "City";
                ((Button)form.Controls.Find("btnSaveAll", true)[0]).PerformClick();
            }
            // The stored value joins the entity's display name, its primary key and the field's
            // attribute name with "|".
            Assert.Equal("Account|AccountId|Address1_City", AppContext.Instance.PropertyServer.GetValue("AdditionalOpenTemplateFilteraccount"));
        }

        [Fact]
        public void TheMetadataCacheOfAServerBeforeRollup12IsUpToDateOnceSaved()
        {
            // IsType both checks the collection's type and casts it, so SaveToCrmCache can be
            // called on it.
            MetaDataCollectionPreRU12 metadata = Assert.IsType<MetaDataCollectionPreRU12>(AppContext.Instance.MasterMetaDataCollection);
            metadata.SaveToCrmCache();
            // Once the cache is saved, the temp value CrmMetaDataCache holds the same server
            // version that the collection reports through IMetaDataCacheInfo.
            Assert.Equal(((IMetaDataCacheInfo)metadata).GetCrmServerVersion(), AppContext.Instance.MscrmConfig.GetTempValue("CrmMetaDataCache", ""));
        }
    }
}
