/*
 * Drives the LineItemCount configuration tool through the controller calls its buttons make, then
 * checks three things: the navigation items XML left in the tool's model, the values stored in the
 * settings entity, and the counts the web app's script shows. LineItemCountToolStandIn resets
 * AppContext once for the class, points ManagedConnection at its CrmStandIn and turns off
 * WindowsFormsSynchronizationContext auto-install. Each test instance first puts LineItemCountXml
 * into SettingsController, which LineItemCounter reads. Run stores the NavigationItems value and
 * opens the form through LineItemCountRunner. It runs the steps from Application.Idle once the
 * form's loop is up, then closes the form and rethrows any failure on the test thread.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.LineItemCount.XMLConfigurationTool;
using Microsoft.Xrm.Sdk;
using Tests;
using Xunit;

namespace DocumentsCorePackServerConfig.Tests
{
    /// <summary>
    /// The tool's singletons on a CRM stand-in of their own.
    /// </summary>
    public class LineItemCountToolStandIn : IDisposable
    {
        /// <summary>
        /// The CRM that this fixture's ManagedConnection talks to; it is disposed only after
        /// AppContext has been reset.
        /// </summary>
        public readonly CrmStandIn Crm = new CrmStandIn();

        public LineItemCountToolStandIn()
        {
            // Resetting first means AppContext.Instance on the next line builds a new context
            // instead of reusing one left by another test class.
            AppContext.Reset();
            AppContext context = AppContext.Instance;
            // Every later call through ManagedConnection, including Stored and Create below,
            // reaches this fixture's CRM through Url and Organization.
            ManagedConnection.Instance.InitParameters = new InitParameters { CrmServerUrl = Crm.Url, OrganisationName = Crm.Organization };
            // as the tool's Main does
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        /// <summary>
        /// Runs once, after the class's last test: the shared context is reset so the next class
        /// builds its own, then the CRM is disposed.
        /// </summary>
        public void Dispose()
        {
            AppContext.Reset();
            Crm.Dispose();
        }
    }

    /// <summary>
    /// The LineItemCount tool as MainForm's button opens it, its buttons' calls made on the open form.
    /// </summary>
    [Collection("LineItemCount tool")]
    public class LineItemCountToolTests : IClassFixture<LineItemCountToolStandIn>
    {
        // as MainForm's LineItemCount tree saves it: contacts and opportunities of accounts, opportunities of contacts
        static readonly string LineItemCountXml = "<LineItemCount><DocumentSummary Name='account'>"
            + "<Entity Name='contact' DisplayCollectionName='Contacts'><DataFetch /><CountFetch><![CDATA[" + CountFetch("contact", "parentcustomerid") + "]]></CountFetch></Entity>"
            + "<Entity Name='opportunity' DisplayCollectionName='Opportunities'><DataFetch /><CountFetch><![CDATA[" + CountFetch("opportunity", "customerid") + "]]></CountFetch></Entity>"
            + "</DocumentSummary><DocumentSummary Name='contact'><Entity Name='opportunity' DisplayCollectionName='Opportunities'><DataFetch /><CountFetch /></Entity></DocumentSummary></LineItemCount>";
        /// <summary>
        /// Kept so TheWebAppCountsEachItemAsTheToolSavedIt can pass the CRM's organization to
        /// WebApp.CountScript.
        /// </summary>
        readonly LineItemCountToolStandIn standIn;

        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with these settings, even after
        /// WithoutASavedLineItemCountXmlTheToolDoesNotOpen replaces them with an empty document.
        /// </summary>
        public LineItemCountToolTests(LineItemCountToolStandIn standIn)
        {
            this.standIn = standIn;
            // This has to happen before Run creates a LineItemCounter, because that constructor
            // reads LineItemCountSettings.
            SettingsController.Instance.LineItemCountSettings = Xml(LineItemCountXml);
        }

        /// <summary>
        /// Builds an aggregate fetch that counts the entity's records whose lookup equals [GUID];
        /// for example ("contact", "parentcustomerid") counts contactid under the alias count where
        /// parentcustomerid is [GUID].
        /// </summary>
        static string CountFetch(string entity, string lookup)
        {
            // The counted attribute is the entity name plus "id", so "opportunity" gives
            // opportunityid.
            return "<fetch aggregate='true'><entity name='" + entity + "'><attribute name='" + entity + "id' aggregate='count' alias='count' />"
                + "<filter><condition attribute='" + lookup + "' operator='eq' value='[GUID]' /></filter></entity></fetch>";
        }

        /// <summary>
        /// Parses the text into a new XmlDocument; LoadXml throws XmlException on malformed XML,
        /// which would fail the test at that point.
        /// </summary>
        static XmlDocument Xml(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        /// <summary>
        /// Opens the tool on the items (null: those stored), runs the steps on the open form, closes it and
        /// gives the items it holds then.
        /// </summary>
        static string Run(string navigationItems, Action<ConfigToolForm, IConfigStore, IXmlConfigSource> steps)
        {
            // With null the value stays as an earlier Run stored it;
            // SavedItemsAreStoredAtOnceAndListedWhenTheToolOpensAgain relies on this to reopen the
            // tool on what it saved.
            if (navigationItems != null) AppContext.Instance.Dalc.SetValue("NavigationItems", navigationItems);
            // The model is created here and kept, so its ConfigDocument can still be read after
            // the form has closed.
            IXmlConfigSource model = new LineItemCounter();
            Exception error = null;
            // Declared as null before it is assigned, so the delegate can refer to itself to
            // unhook.
            EventHandler opened = null;
            opened = delegate
            {
                // Idle fires every time the message loop runs out of work, so the handler removes
                // itself first and the steps run only once.
                Application.Idle -= opened;
                // The runner hands back no form, so the open form is looked up by its name.
                ConfigToolForm form = (ConfigToolForm)Application.OpenForms["ConfigToolForm"];
                try
                {
                    // m_Controller is the form's private IConfigStore; the steps call it directly,
                    // just as the buttons' handlers do.
                    steps(form, SharePointTests.Field<IConfigStore>(form, "m_Controller"), model);
                }
                catch (Exception e)
                {
                    // The exception is only kept, so the form still closes below; it is rethrown
                    // after the runner returns.
                    error = e;
                }
                // The private closeSilently flag is set by reflection before Close, because tests
                // such as the saved-items one close the form with unsaved changes.
                typeof(ConfigToolForm).GetField("closeSilently", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, true);
                form.Close();
            };
            Application.Idle += opened;
            // The runner's constructor opens the form and runs its loop. The checks below rely on
            // it returning only after the form has closed.
            new LineItemCountRunner(model);
            if (error != null) throw error;
            // This is the model's XML, not the stored value: items added after Save are still in
            // it.
            return model.ConfigDocument.OuterXml;
        }

        /// <summary>
        /// Reads a key from the Professional settings entity of the product, giving "" when the key
        /// has no value.
        /// </summary>
        static string Stored(string key)
        {
            return SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePackServer, eProductType.Professional, ManagedConnection.Instance, false, false).GetValue(key, "");
        }

        [Fact]
        public void NavigationItemsAreAddedRenamedAndDeletedAndANameXPathCannotTakeIsRefused()
        {
            // Expected outcome: navTasks renamed to navOpenTasks, navCalls deleted, and "my tasks"
            // never added.
            Assert.Equal("<navItems><navOpenTasks /></navItems>", Run("<navItems />", delegate (ConfigToolForm form, IConfigStore tool, IXmlConfigSource model)
            {
                // the Add button calls AddNaviItem; its XPathException gives the naming rule's message
                tool.AddNaviItem("navTasks");
                // A name with a space is not a valid element name for XPath, so AddNaviItem throws
                // and the list keeps only navTasks.
                Assert.Throws<XPathException>(() => tool.AddNaviItem("my tasks"));
                tool.AddNaviItem("navCalls");
                tool.RenameNaviItem("navTasks", "navOpenTasks");
                tool.DeleteNaviItem("navCalls");
                // The list box follows the model after each call, so it already shows the rename
                // and the delete.
                Assert.Equal(new[] { "navOpenTasks" }, form.NavItemListBox.Items.Cast<string>());
            }));
        }

        [Fact]
        public void FetchXmlsAreAddedEditedAndDeletedWithinTheItemsSettingsEntity()
        {
            // The expected XML keeps only the fetch at index 0, with the text and type that
            // SetItemDetails gave it, inside the item's contact element.
            Assert.Equal("<navItems><navContacts><contact><inner type=\"1;2\"><![CDATA[<fetch c='3' />]]></inner></contact></navContacts></navItems>",
                Run("<navItems><navContacts><contact /></navContacts></navItems>", delegate (ConfigToolForm form, IConfigStore tool, IXmlConfigSource model)
            {
                // Both fetches go into navContacts' settings entity element: c='1' at index 0 and
                // c='2' at index 1, the third argument being the type.
                tool.AddFetchXml("<fetch c='1' />", "navContacts", "1");
                tool.AddFetchXml("<fetch c='2' />", "navContacts", "");
                // Replaces index 0: c='1' becomes c='3' and its type becomes "1;2".
                tool.SetItemDetails("navContacts", "<fetch c='3' />", "1;2", 0);
                // the Delete button calls DeleteFetchXml
                tool.DeleteFetchXml("navContacts", 1);
                Assert.Equal(new[] { "fetch1" }, form.FetchXmlListBox.Items.Cast<string>());
                Assert.Equal("1;2", tool.GetFetchType("navContacts", 0));
            }));
        }

        [Fact]
        public void DontUseDefaultFetchTakesTheSettingsEntityFromTheItemAndGivesTheDefaultOneBack()
        {
            // The stored item already holds its fetch, inner F, inside a contact settings entity
            // element.
            Run("<navItems><navContacts><contact><inner>F</inner></contact></navContacts></navItems>", delegate (ConfigToolForm form, IConfigStore tool, IXmlConfigSource model)
            {
                // with no item selected the box changes nothing
                Assert.Empty(SharePointTests.Messages(() => form.UseDefaultFetchCheckBox.Checked = true));
                // Selecting the item fills the combo box with its settings entity, contact.
                form.SelectedNavItemIndex = 0;
                Assert.Equal("contact", form.SettingsEntityComboBox.SelectedItem);
                // The text comes from LineItemCountSettings, namely the account summary's contact
                // CountFetch, not from the item.
                Assert.Equal(CountFetch("contact", "parentcustomerid"), form.SettingsEntityFetchXmlTextBox.Text);
                // Checking moves contact's children up into navContacts, drops the contact element
                // and stores navContactsDefaultFetchDisabled as "True".
                form.UseDefaultFetchCheckBox.Checked = true;
                Assert.Equal("<navItems><navContacts><inner>F</inner></navContacts></navItems>", model.ConfigDocument.OuterXml);
                Assert.Equal("True", AppContext.Instance.ConfigurationReader.GetValue("navContactsDefaultFetchDisabled", ""));
                // Unchecking wraps the children back into a contact element, so the item returns
                // to how it was loaded.
                form.UseDefaultFetchCheckBox.Checked = false;
                Assert.Equal("<navItems><navContacts><contact><inner>F</inner></contact></navContacts></navItems>", model.ConfigDocument.OuterXml);
            });
        }

        [Fact]
        public void SavedItemsAreStoredAtOnceAndListedWhenTheToolOpensAgain()
        {
            Run("<navItems />", delegate (ConfigToolForm form, IConfigStore tool, IXmlConfigSource model)
            {
                tool.AddNaviItem("navTasks");
                // Save writes the items to the settings entity at once, so a later close without
                // saving keeps them.
                tool.Save();
                // This item is only in the model; the check after Run shows it was never stored.
                tool.AddNaviItem("navUnsaved");
            });
            Assert.Equal("<navItems><navTasks /></navItems>", Stored("NavigationItems"));
            // Passing null keeps the stored value, so the reopened tool lists exactly what Save
            // wrote.
            Run(null, (form, tool, model) => Assert.Equal(new[] { "navTasks" }, form.NavItemListBox.Items.Cast<string>()));
        }

        [Fact]
        public void OverwriteWithDefaultsSavesTheItemsFirstAndImportKeepsThem()
        {
            // Matches the account summary in LineItemCountXml: navContacts with contact and
            // navOpportunities with opportunity, after its DisplayCollectionName values Contacts
            // and Opportunities.
            const string defaults = "<navContacts><contact /></navContacts><navOpportunities><opportunity /></navOpportunities>";
            // SaveBeforeReset stores navTasks first; Reset then swaps the model's items for the
            // defaults, which is what Run returns.
            Assert.Equal("<navItems>" + defaults + "</navItems>", Run("<navItems><navTasks /></navItems>", (form, tool, model) => { tool.SaveBeforeReset(); tool.Reset(); }));
            Assert.Equal("<navItems><navTasks /></navItems>", Stored("NavigationItems"));
            // Import adds navOpportunities, which is missing, but leaves the existing navContacts
            // as it was, with inner F and no contact element.
            Assert.Equal("<navItems><navContacts><inner>F</inner></navContacts><navOpportunities><opportunity /></navOpportunities></navItems>",
                Run("<navItems><navContacts><inner>F</inner></navContacts></navItems>", (form, tool, model) => tool.ImportDefaultItems()));
        }

        [Fact]
        public void WithoutASavedLineItemCountXmlTheToolDoesNotOpen()
        {
            // An empty XmlDocument has no DocumentElement; the test expects the LineItemCounter
            // constructor to throw NullReferenceException on it.
            SettingsController.Instance.LineItemCountSettings = new XmlDocument();
            Assert.Throws<NullReferenceException>(() => new LineItemCounter());
        }

        [Fact]
        public void TheWebAppCountsEachItemAsTheToolSavedIt()
        {
            // One account with two contacts and one opportunity, so the script should show (2) on
            // navContacts and (1) on navOpportunities.
            Guid account = Create("account", "name", "Contoso");
            Create("contact", "parentcustomerid", new EntityReference("account", account));
            Create("contact", "parentcustomerid", new EntityReference("account", account));
            Create("opportunity", "customerid", new EntityReference("account", account));
            // The web app reads LineItemCountXML from the store, so it is written there directly
            // as well as being in SettingsController.
            AppContext.Instance.Dalc.SetValue("LineItemCountXML", LineItemCountXml);
            Run("<navItems />", delegate (ConfigToolForm form, IConfigStore tool, IXmlConfigSource model)
            {
                // Import gives navContacts and navOpportunities; navContacts then gets a data
                // fetch of type "1" filtered on [GUID].
                tool.ImportDefaultItems();
                tool.AddFetchXml("<fetch><entity name='contact'><attribute name='contactid' /><filter><condition attribute='parentcustomerid' operator='eq' value='[GUID]' /></filter></entity></fetch>", "navContacts", "1");
                tool.Save();
            });

            // The script appends " (n)" to the text of each item's element, where n is the item's
            // count for this account.
            string script = WebApp.CountScript(standIn.Crm.Organization, account);
            Assert.Contains("getElementById('navContacts');  if (hello != null)  hello.childNodes[1].firstChild.data = hello.childNodes[1].firstChild.data + ' (2)';", script);
            Assert.Contains("getElementById('navOpportunities');  if (hello != null)  hello.childNodes[1].firstChild.data = hello.childNodes[1].firstChild.data + ' (1)';", script);
        }

        /// <summary>
        /// Creates a record of the entity with a single attribute set and returns the new record's
        /// id.
        /// </summary>
        static Guid Create(string entity, string attribute, object value)
        {
            Entity record = new Entity(entity);
            record[attribute] = value;
            return ManagedConnection.Instance.CrmCommunicator.Create(record);
        }
    }
}
