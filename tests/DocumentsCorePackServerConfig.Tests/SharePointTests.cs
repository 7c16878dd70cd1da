/*
 * Tests the SharePoint tab of the main window by calling the private handlers its controls start.
 * SharePointTool fills the window with LoadForm, enters the SharePoint server's URL as a user
 * types it and enables SharePoint storage. It also builds a site tree on disk: a Home root in
 * German, a German template STS#1, and a Sales web with a Contracts library and a 2024 folder.
 * Call and Field reach private members by reflection. Messages records and closes the message
 * boxes a handler opens, so a test can check what the user was told. Tests restore whatever shared
 * state they change in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider;
using DocumentsCorePackServerConfig.Classes.Enums;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.Forms;
using Tests;
using Xunit;

namespace DocumentsCorePackServerConfig.Tests
{
    /// <summary>
    /// The loaded tool with its window filled (LoadForm) and a copy of the SharePoint stand-in with the UploadFile
    /// service: a German root web with a German web template beside the English one, and a sub-web Sales (library
    /// Contracts, folder 2024). The server is entered as a user types it.
    /// </summary>
    public class SharePointTool : LoadedTool, IDisposable
    {
        /// <summary>
        /// Created with the fixture and disposed after the base tool.
        /// </summary>
        public readonly SharePointStandIn SharePoint = new SharePointStandIn();

        public SharePointTool()
        {
            // Marker files shape the site tree: .spweb gives a web its Title and Language, and
            // .splist makes Contracts a library.
            string root = SharePoint.Root;
            Directory.CreateDirectory(Path.Combine(root, "Sales", "Contracts", "2024"));
            File.WriteAllText(Path.Combine(root, "Sales", ".spweb"), "Title=Sales");
            File.WriteAllText(Path.Combine(root, "Sales", "Contracts", ".splist"), "");
            // Language=1031 is the German locale id, for both the root web and the STS#1 template
            // below.
            File.WriteAllText(Path.Combine(root, ".spweb"), "Title=Home\nLanguage=1031");
            Directory.CreateDirectory(Path.Combine(root, ".sptemplates", "STS#1"));
            File.WriteAllText(Path.Combine(root, ".sptemplates", "STS#1", ".spweb"), "Title=Teamwebsite\nLanguage=1031");
            // an entity without a label in the user's language gets no row or node
            DialogTests.WithEntity(null, () => SharePointTests.Call(Main, "LoadForm"));
            TextBox server = SharePointTests.Field<TextBox>(Main, "spsServerTextBox");
            server.Text = SharePoint.Url;
            SharePointTests.Call(Main, "StripServerPrefix", server, EventArgs.Empty);
            // Storage is turned on, as the tab's checks expect it to be.
            SharePointTests.Field<CheckBox>(Main, "cbEnableSharePointStorage").Checked = true;
        }

        /// <summary>
        /// Hides LoadedTool's Dispose: the base tool is disposed first, then the SharePoint server.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            SharePoint.Dispose();
        }
    }

    /// <summary>
    /// The SharePoint tab's jobs, each from the main window's handler as its control starts it.
    /// </summary>
    public class SharePointTests : IClassFixture<SharePointTool>
    {
        readonly SharePointTool tool;

        public SharePointTests(SharePointTool tool)
        {
            this.tool = tool;
        }

        /// <summary>
        /// Calls the first private instance method with this name and this number of arguments.
        /// Overloads of the same arity are not told apart, and Invoke wraps any exception in
        /// TargetInvocationException.
        /// </summary>
        internal static object Call(object target, string method, params object[] arguments)
        {
            return target.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).First(m => m.Name == method && m.GetParameters().Length == arguments.Length).Invoke(target, arguments);
        }

        /// <summary>
        /// Reads a private instance field and casts it; GetField returns null for a wrong name, and
        /// this then throws.
        /// </summary>
        internal static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// The texts of the message boxes that open shows, each closed without Yes.
        /// </summary>
        internal static List<string> Messages(Action open)
        {
            // closed keeps each box that was already read, so a box still closing on a later tick
            // is not read twice.
            List<string> texts = new List<string>();
            List<Form> closed = new List<Form>();
            // A WinForms timer ticks on the UI thread. It keeps ticking while a modal box runs its
            // own loop, so boxes that open inside open are found and closed.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // Only visible forms of type MessageBoxForm are taken, and ToList copies them
                // before any is closed.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm" && !closed.Contains(f)).ToList())
                {
                    texts.Add(Field<string>(box, "msgbox_text"));
                    closed.Add(box);
                    box.Close();
                }
            };
            timer.Start();
            open();
            // The timer is disposed once open returns, so it does not close boxes opened later.
            timer.Dispose();
            return texts;
        }

        /// <summary>
        /// The Folders mode chosen and checked with the Check button.
        /// </summary>
        List<string> CheckFolders()
        {
            return Messages(delegate
            {
                // Selecting Folders mode and then running UpdateSettingsControlStates with the
                // Check button as sender makes the tab check the upload service.
                Field<RadioButton>(tool.Main, "beSPSForCommon").Checked = true;
                Call(tool.Main, "UpdateSettingsControlStates", Field<Button>(tool.Main, "beCheckSps"), EventArgs.Empty);
            });
        }

        [Fact]
        public void TheUploadFileServiceIsAcceptedInVersionX3()
        {
            Assert.Equal(tool.SharePoint.Url.Substring("http://".Length), SettingsController.Instance.SPSServerName);
            // No message means the upload service was found and its version accepted.
            Assert.Empty(CheckFolders());
            Assert.Equal(SpsSaveMethod.Folders, SettingsController.Instance.SpsSaveMethod);
            // In Folders mode the versioning box is enabled.
            Assert.True(Field<CheckBox>(tool.Main, "bVersioning").Enabled);
        }

        [Fact]
        public void AnUploadFileServiceOfAnotherVersionOrNoneIsRefused()
        {
            // The service file sits in isapi beside the site root. Its text is kept so finally can
            // put it back for the other tests.
            string asmx = Path.Combine(tool.SharePoint.Root, "..", "isapi", "UploadFile.asmx"), installed = File.ReadAllText(asmx);
            try
            {
                // The replacement service reports an older version than the tool needs.
                File.WriteAllText(asmx, "<%@ WebService Language=\"C#\" Class=\"Old\" %>\n[System.Web.Services.WebService(Namespace = \"http://sharepoint.microsoft.com/samples/\")]\n"
                    + "public class Old : System.Web.Services.WebService { [System.Web.Services.WebMethod] public string WebServiceVersion() { return \"1.2.0.0\"; } }");
                Assert.Contains("WebService on " + SettingsController.Instance.SPSServerName + " is a older version than needed!", CheckFolders().Single());
                // On a refused check the Folders option is unchecked again.
                Assert.False(Field<RadioButton>(tool.Main, "beSPSForCommon").Checked);
                File.Delete(asmx);
                // With the file gone, just checking the option reports that the service was not
                // found.
                Assert.Contains("WebService on " + SettingsController.Instance.SPSServerName + " was not found!", Messages(() => Field<RadioButton>(tool.Main, "beSPSForCommon").Checked = true).Single());
            }
            finally
            {
                File.WriteAllText(asmx, installed);
            }
        }

        [Fact]
        public void CrmIntegratedSharePointIsRefusedWhereNoEntityHasDocumentManagement()
        {
            // Document management is switched off on every entity that had it, and only those
            // entities are switched back on in finally.
            var enabled = AppContext.Instance.CRMConn.CustomizeableEntities.Where(m => m.IsDocumentManagementEnabled == true).ToList();
            enabled.ForEach(m => m.IsDocumentManagementEnabled = false);
            try
            {
                RadioButton crmIntegrated = Field<RadioButton>(tool.Main, "rbDirectIntegration");
                Assert.Equal("CRM Integrated SharePoint is not enabled", Messages(delegate
                {
                    crmIntegrated.Checked = true;
                    Call(tool.Main, "UpdateSettingsControlStates", crmIntegrated, EventArgs.Empty);
                }).Single());
                // After the message, the option is unchecked again.
                Assert.False(crmIntegrated.Checked);
            }
            finally
            {
                enabled.ForEach(m => m.IsDocumentManagementEnabled = true);
            }
        }

        [Fact]
        public void TheDefaultDocumentsFolderIsPickedInALibraryOfASubWeb()
        {
            DialogTests.Answer(() => Call(tool.Main, "OnSelectDefaultDocumentsFolderClick", null, EventArgs.Empty), d =>
            {
                TreeView tree = d.Controls.OfType<TreeView>().Single();
                // Top-level nodes are the webs, titled from their .spweb files: Home and Sales.
                Assert.Equal(new[] { "Home", "Sales" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                // Sales' first child is its library, Contracts.
                TreeNode library = tree.Nodes[1].Nodes[0];
                // a server that does not answer: expanding says so and can be tried again
                SharePointFolderBrowser browser = (SharePointFolderBrowser)d;
                string server = browser.Server;
                // The browser is sent to a local port from AspNetHost.FreePort, where no server
                // answers, so expanding must show exactly one message.
                browser.Server = "127.0.0.1:" + AspNetHost.FreePort();
                Assert.Single(Messages(() => library.Expand()));
                // With the server put back, expanding the same node works, which shows that a
                // failed expand can be tried again.
                browser.Server = server;
                library.Expand();
                tree.SelectedNode = library.Nodes[0];
            });
            SettingsController settings = SettingsController.Instance;
            Assert.Equal("Sales/Contracts/2024", Field<TextBox>(tool.Main, "defaultDocumentsFolderTextBox").Text);
            // Picking 2024 sets the site, list, folder and the list's internal name.
            Assert.Equal(new[] { "Sales", "Contracts", "2024", "Contracts" }, new[] { settings.SpsDocumentsDefaultSite, settings.SpsDocumentsDefaultList,
                settings.SpsDocumentsDefaultFolder, settings.SpsDocumentsDefaultListInternalName });
            // Parse throws unless the stored list id is a GUID.
            Guid.Parse(settings.SpsDocumentsDefaultListId);
        }

        [Fact]
        public void WithProxyUseTheServerIsReachedThroughTheSystemsProxy()
        {
            // a server name that only the proxy, the stand-in's host, knows
            string server = SettingsController.Instance.SPSServerName;
            // The system proxy is kept, so finally can restore it together with the server name
            // and UseWebProxy.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // The name keeps the port of the SharePoint server, so the proxy forwards requests to
            // that port.
            SettingsController.Instance.SPSServerName = "sharepoint.example:" + new Uri(tool.SharePoint.Url).Port;
            WebRequest.DefaultWebProxy = new WebProxy(tool.SharePoint.Url);
            ManagedConnection.Instance.InitParameters.UseWebProxy = true;
            try
            {
                DialogTests.Answer(() => Call(tool.Main, "OnSelectDefaultDocumentsFolderClick", null, EventArgs.Empty), d =>
                {
                    TreeNode library = d.Controls.OfType<TreeView>().Single().Nodes[1].Nodes[0];
                    library.Expand();
                    library.TreeView.SelectedNode = library.Nodes[0];
                });
            }
            finally
            {
                ManagedConnection.Instance.InitParameters.UseWebProxy = false;
                WebRequest.DefaultWebProxy = proxy;
                SettingsController.Instance.SPSServerName = server;
            }
            // The folder is picked through the proxy just as it is directly.
            Assert.Equal("Sales/Contracts/2024", Field<TextBox>(tool.Main, "defaultDocumentsFolderTextBox").Text);
        }

        [Fact]
        public void TheRootSiteIsPickedAndTheTemplatesOfTheWebsLanguageListed()
        {
            DialogTests.Answer(() => Call(tool.Main, "PickRootDocumentSite", null, EventArgs.Empty), d =>
            {
                ListBox sites = d.Controls.OfType<ListBox>().Single();
                // The sites listed are the root URL and the Sales sub-web under it.
                Assert.Equal(new[] { tool.SharePoint.Url, tool.SharePoint.Url + "/Sales" }, sites.Items.Cast<string>());
                sites.SelectedIndex = 0;
            });
            Call(tool.Main, "RefreshSharePointTemplates", null, EventArgs.Empty);
            // Only the template in the root web's language is listed: Teamwebsite, German like
            // Home.
            Assert.Equal(new[] { "Teamwebsite" }, Field<ComboBox>(tool.Main, "listComboBox").Items.Cast<object>().Select(t => t.ToString()));
            // Both the root site and its template are stored in the controller.
            Assert.Equal(new[] { tool.SharePoint.Url, "STS#1" }, new[] { SettingsController.Instance.SpsSitesRootSite, SettingsController.Instance.SpsSitesRootTemplate });
        }

        [Fact]
        public void TheSitesModeIsSavedAndReadBack()
        {
            SettingsController settings = SettingsController.Instance;
            // The values are in the same order as the keys passed to DialogTests.Saved below.
            string[] values = { "Sites", "{10335578-D2D1-B5B1-548E-1DFDC690F44F}", "Contracts", "2024", "Sales", "Contracts", tool.SharePoint.Url, "STS#1" };
            settings.SharePointDocumentsEntities.Add("account");
            settings.SpsSitesDocumentLibraryName = "Documents";
            settings.SpsSaveMethod = SpsSaveMethod.Sites;
            settings.SpsDocumentsDefaultListId = values[1];
            settings.SpsDocumentsDefaultList = values[2];
            settings.SpsDocumentsDefaultFolder = values[3];
            settings.SpsDocumentsDefaultSite = values[4];
            settings.SpsDocumentsDefaultListInternalName = values[5];
            settings.SpsSitesRootSite = values[6];
            settings.SpsSitesRootTemplate = values[7];
            // Each value set on the controller must be stored under its key.
            Assert.Equal(values, DialogTests.Saved("SPSSaveMethod", "SPSDocumentsDefaultListID", "SPSDocumentsDefaultList", "SPSDocumentsDefaultFolder",
                "SPSDocumentsDefaultSite", "SPSDocumentsDefaultListInternalName", "SPSSitesRootSite", "SPSSitesRootTemplate"));
            // Reset drops the singleton, so Load reads the values back from the store and not from
            // memory.
            SettingsController.Reset();
            settings = SettingsController.Instance;
            settings.Load();
            Assert.Equal(values, new[] { settings.SpsSaveMethod.ToString(), settings.SpsDocumentsDefaultListId, settings.SpsDocumentsDefaultList, settings.SpsDocumentsDefaultFolder,
                settings.SpsDocumentsDefaultSite, settings.SpsDocumentsDefaultListInternalName, settings.SpsSitesRootSite, settings.SpsSitesRootTemplate });
        }
    }
}
