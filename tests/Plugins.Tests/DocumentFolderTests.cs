using System;
using System.IO;
using System.Linq;
using System.Net;
using ALVORIA.CrmDataProvider;
using ALVORIA.Plugins.NoSandbox;
using ALVORIA.Plugins.NoSandbox.Common;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Tests;
using Xunit;
using DirectoryInfo = ALVORIA.CrmDataProvider.DirectoryInfo;

namespace Plugins.Tests
{
    /// <summary>
    /// The CRM plug-in run by the CRM host's stand-in (stubs/PluginHost) against the served web app, whose settings
    /// are written as the config tool writes them; and the SharePoint folders and sites behind SharepointLink.
    /// </summary>
    public class DocumentFolderTests : IClassFixture<WebApp>
    {
        readonly WebApp app;

        public DocumentFolderTests(WebApp app)
        {
            this.app = app;
        }

        Guid CreateAccount(PluginHost.PluginHost host, IPlugin plugin, string name)
        {
            Entity account = new Entity("account");
            account["name"] = name;
            return host.Create(plugin, account);
        }

        string[] DebugMessages(string attribute = "alvoria_message")
        {
            return app.Connection.CrmCommunicator.RetrieveMultiple(new QueryExpression("alvoria_belmetixcom_debug") { ColumnSet = new ColumnSet(true) })
                .Entities.Select(e => (string)e[attribute]).ToArray();
        }

        [Fact]
        public void OnCreateThePluginHasTheWebAppMakeTheRecordsFolderAndSubfolders()
        {
            string share = Path.Combine(Path.GetTempPath(), "fx-" + Guid.NewGuid().ToString("N"));
            app.Settings.SetValue("UseFxForDocuments", "true");
            app.Settings.SetValue("FxDocumentsDefaultFolder", share);
            app.Settings.SetValue("subfolderaccount", "Offers;Orders");
            app.Settings.SetValue("DCPServerUrl", "http://127.0.0.1");
            app.Settings.SetValue("WebApplicationPort", new Uri(app.Url).Port.ToString());
            app.Settings.SetValue("PluginUser", "crmplugin");
            app.Settings.SetValue("PluginPassword", LicenseCryptography.Encrypt("s3cret", "ALVORIA.Plugins.NoSandbox.Common"));
            app.Settings.SetValue("PluginDomain", "DEMO");
            PluginHost.PluginHost host = new PluginHost.PluginHost(app.Crm.Url, app.Crm.Organization);
            DirectoryCreatePlugin plugin = new DirectoryCreatePlugin();
            try
            {
                Guid contoso = CreateAccount(host, plugin, "Contoso");
                string folder = Path.Combine(share, "Contoso" + contoso.ToString("B").ToUpper());
                Assert.True(Directory.Exists(Path.Combine(folder, "Offers")) && Directory.Exists(Path.Combine(folder, "Orders")));
                Assert.Contains(DebugMessages(), m => m.Contains("response output: Finished! " + folder));

                // CRM keeps the instance; no "Plugin" settings with debug = true: debugging is off now, the folders are made all the same
                Guid fabrikam = CreateAccount(host, plugin, "Fabrikam");
                Assert.True(Directory.Exists(Path.Combine(share, "Fabrikam" + fabrikam.ToString("B").ToUpper(), "Orders")));
                Assert.Single(DebugMessages());

                // debugging on again: the instance's next run logs itself alone, under its own start time
                Guid pluginSettings = app.Create("alvoria_belmetix_settings", "alvoria_name", "Plugin");
                app.Create("alvoria_belmetix_key", "alvoria_name", "debug", "alvoria_keyvalue", "true", "alvoria_belmetix_settingsid", new EntityReference("alvoria_belmetix_settings", pluginSettings));
                Guid tailspin = CreateAccount(host, plugin, "Tailspin");
                Assert.Contains(DebugMessages(), m => m.Contains(tailspin.ToString()));
                Assert.DoesNotContain(DebugMessages(), m => m.Contains(fabrikam.ToString()));
                Assert.Equal(2, DebugMessages("alvoria_ticks").Distinct().Count());

                // SharePoint storage: SharepointLink answers the plug-in with its licence text
                app.Settings.SetValue("UseFxForDocuments", "false");
                app.Settings.SetValue("UseSpsForDocuments", "true");
                CreateAccount(host, new DirectoryCreatePlugin(), "Northwind");
                Assert.Contains(DebugMessages(), m => m.Contains("response output: License Error"));
            }
            finally
            {
                Directory.Delete(share, true);
            }
            // called without an id, both pages say so
            Assert.Equal("QueryString missing: typename/id", app.Request("/FileExplorer/FileExplorer.aspx?orgname=dcp&typeName=account&noredirect=true", new CookieContainer()));
            Assert.StartsWith("QueryString missing: typename/idLicense Error", app.Request("/SharePoint/SharepointLink.aspx?orgname=dcp&typeName=account&noredirect=true", new CookieContainer()));
        }

        [Fact]
        public void BehindTheLicenceCheckTheRecordGetsItsSharePointFolderOrSiteAndItsUrl()
        {
            using (SharePointStandIn sharePoint = new SharePointStandIn())
            {
                app.Settings.SetValue("SPSServerName", new Uri(sharePoint.Url).Authority);
                app.Settings.SetValue("SPSDocumentsDefaultList", "Documents");
                app.Settings.SetValue("SPSDocumentsDefaultFolder", "Accounts");
                app.Settings.SetValue("SPSSitesRootTemplate", "STS#0");
                app.Settings.SetValue("SPSSitesDocLibName", "Documents");
                Guid id = app.Create("account", "name", "Adventure Works");
                ManagedConnection connection = app.Connection;
                DirectoryInfo directoryInfo = new DirectoryInfo(ref connection);
                string name = id.ToString("N").ToUpper();

                // save method folders: a folder of the record in the entity's list, with the subfolder
                Assert.Equal(sharePoint.Url + "/Documents/Accounts/" + name + "/Offers", directoryInfo.SPFolderStrukturlink(id, "account", "Offers"));
                Assert.True(Directory.Exists(Path.Combine(sharePoint.Root, "Documents", "Accounts", name, "Offers")));

                // save method sites: a site of the record, titled with its name; again it is found
                Assert.Equal(sharePoint.Url + "/" + name, directoryInfo.SPSiteStrukturlink(id, "account"));
                Assert.Contains("Title=Adventure Works", File.ReadAllText(Path.Combine(sharePoint.Root, name, ".spweb")));
                Assert.Equal(sharePoint.Url + "/" + name, directoryInfo.SPSiteStrukturlink(id, "account"));

                // a list that is not there: the error text the page tests
                app.Settings.SetValue("SPSDocumentsDefaultList", "Missing");
                Assert.StartsWith("Error(SPFolderStrukturlink): <Error>The folder /Missing/Accounts does not exist.", directoryInfo.SPFolderStrukturlink(id, "account", null));
            }
        }
    }
}
