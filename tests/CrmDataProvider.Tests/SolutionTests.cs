/*
 * Runs the config tool's solution jobs against a CrmStandIn. Install imports a packaged solution
 * zip through SolutionInstaller with plug-ins activated and a given version, and Solutions looks
 * up solution records by unique name. SaveConfiguration installs the all-entities configuration,
 * exports it through ConfigSolution and edits its customization tree of entities, ribbon groups,
 * buttons, nav-bar links and plug-in steps. It then re-imports the result with ImportAsProtected.
 * The tests export again to check that additions persist and deletions stick, and read the written
 * customizations.xml to see how button ids, commands and enable/display rules are laid out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Crm5.Solutions;
using ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses;
using ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses.RuleDefinitions;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Titan.Settings;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Tests;
using Xunit;

namespace CrmDataProvider.Tests
{
    /// <summary>
    /// The solution jobs of the config tool's Load and Save, called as SettingsController calls them.
    /// </summary>
    [Collection("Logging")]
    public class SolutionTests : IDisposable
    {
        const string GRIDBUTTON = "belmetix.dcp.grid.printinword.account";
        const string FORMBUTTON = "belmetix.dcp.form.printinword.account";
        const string NAVBARLINK = "alvoria_navFileExplorer2011";
        const string PLUGIN = "ALVORIA.Plugins.NoSandbox.DirectoryCreatePlugin";
        readonly CrmStandIn crm = new CrmStandIn();
        readonly ManagedConnection connection = ManagedConnection.GetManagedConnection(eProduct.DocumentsCorePackServer, eProductType.Professional);

        public SolutionTests()
        {
            // Set before any call so the installer, exports and queries all reach this test's crm.
            connection.InitParameters = new InitParameters { CrmServerUrl = crm.Url, OrganisationName = crm.Organization };
        }

        public void Dispose()
        {
            crm.Dispose();
        }

        bool Install(string file, string version)
        {
            SolutionImportOptions options = new SolutionImportOptions();
            options.SetActivatePlugins(true);
            // The version string becomes a Version, so "2013.9" is read back from the server as
            // 2013.9.0.0.
            options.SetSolutionVersion(new Version(version));
            options.SetSolutionFile(file);
            // Returns the loader's success flag; a zip that isn't there gives false, as the first
            // test checks.
            return SolutionInstaller.Instance.LoadSolutionFromResource(options, false, connection);
        }

        List<Entity> Solutions(string uniqueName)
        {
            QueryExpression query = new QueryExpression { ColumnSet = new ColumnSet("uniquename", "version"), EntityName = "solution" };
            query.Criteria.AddCondition("uniquename", ConditionOperator.Equal, uniqueName);
            // One entity per solution record with that unique name, so a duplicate import would
            // show as a second row.
            return connection.CrmCommunicator.RetrieveMultiple(query).Entities.ToList();
        }

        /// <summary>
        /// Load's first run, then Save's: a print button on the account grid and form, a nav-bar
        /// link, the plug-in step, the all-entities solution removed and the configuration imported.
        /// </summary>
        MsCrmExportedSolution SaveConfiguration()
        {
            // Installed at 2013.2; after the import below, the config solution reports 2013.2.0.0.
            Assert.True(Install("essentials\\DocumentsCorePackServerConfigAllEntities.zip", "2013.2"));
            // Changes made below reach the server only through ImportAsProtected.
            MsCrmExportedSolution solution = ConfigSolution.GetConfigSolution(connection);
            CustomizationEntity account = solution.Customization.Entities["account"];
            // Enable roles are flags, so AtLeastOne | OrganizationOwned puts both enable rules on
            // the button's command.
            Button grid = account.Grid.CreateOrRetrieveGroup().CreateOrRetrieveButton(GRIDBUTTON, eEnableRoles.AtLeastOne | eEnableRoles.OrganizationOwned, eDisplayRoles.Web);
            grid.SetLabel("Create Document");
            grid.SetAction("alvoria_dcp_js_jslibrary", "DCP.Lib_Registry.printFromGrid", new List<CommandDefinition.eJavaScriptCommands> { CommandDefinition.eJavaScriptCommands.SELECTEDENTITIES });
            account.Form.CreateOrRetrieveGroup().CreateOrRetrieveButton(FORMBUTTON, eEnableRoles.OrganizationOwned | eEnableRoles.MobileExpress, eDisplayRoles.Web).SetAction("alvoria_dcp_js_jslibrary", "DCP.Lib_Registry.printInWord");
            // The link's title is set in the solution's own language.
            account.NavBar.CreateOrRetrieveProductLink(NAVBARLINK, "alvoria_WebApplicationPreloaderDCPFX", true).SetLanguageTitle(solution.Language, "FileExplorer Documents");
            // Registers the DirectoryCreatePlugin step on Create for account inside the exported
            // solution.
            account.SDKMessageStepsNoSandBox.CreateOrRetrieveStep(PLUGIN, "Create");
            // Deleted before the import, so afterwards only the config solution remains, as the
            // next test asserts.
            MsCrmLiveSolution.DeleteSolution("DocumentsCorePackServerConfigAllEntities", connection);
            // The import must succeed; it leaves the solution zip at ImportedFromPath.
            Assert.True(solution.ImportAsProtected(false));
            return solution;
        }

        [Fact]
        public void ASolutionIsImportedOnceAndFoundByUniqueNameAndVersion()
        {
            Assert.True(Install("essentials\\DocumentsCorePackServerCore.zip", "2013.9"));
            // The second import of the same version must also report success and still leave a
            // single solution record.
            Assert.True(Install("essentials\\DocumentsCorePackServerCore.zip", "2013.9"));
            Entity core = Assert.Single(Solutions("DocumentsCorePackServerCore"));
            Assert.Equal("2013.9.0.0", core["version"]);
            Assert.False(Install("essentials\\NoSuchSolution.zip", "1.0"));
        }

        [Fact]
        public void ButtonsLinkAndPluginStepAddedToTheExportedConfigurationAreThereInItsNextExport()
        {
            MsCrmExportedSolution saved = SaveConfiguration();
            Assert.Empty(Solutions("DocumentsCorePackServerConfigAllEntities"));
            Assert.Equal("2013.2.0.0", Solutions("DocumentsCorePackServerConfig")[0]["version"]);
            Assert.True(File.Exists(saved.ImportedFromPath));

            // A fresh export, so everything asserted below comes back from the server and not from
            // saved.
            MsCrmExportedSolution exported = ConfigSolution.GetConfigSolution(connection);
            CustomizationEntity account = exported.Customization.Entities["account"];
            // RetrieveGroup and RetrieveButton only find; unlike the CreateOrRetrieve calls, they
            // add nothing.
            Button grid = account.Grid.RetrieveGroup().RetrieveButton(GRIDBUTTON);
            Assert.Equal("Create Document", grid.Labels.Single().Value);
            Assert.Equal("alvoria_dcp_js_jslibrary", grid.Command.Library);
            Assert.Equal("DCP.Lib_Registry.printFromGrid", grid.Command.JavaScriptFunction);
            Assert.NotNull(account.Form.RetrieveGroup().RetrieveButton(FORMBUTTON));
            // Even after DeleteNavigation(true) on this copy, the product link is still found in
            // the nav bar.
            account.DeleteNavigation(true);
            Assert.NotNull(account.NavBar.RetrieveProductLink(NAVBARLINK));
            // CreateOrRetrieveStep returns the existing step in both copies, so equal ids show the
            // step was kept rather than created again on import.
            Assert.Equal(saved.Customization.Entities["account"].SDKMessageStepsNoSandBox.CreateOrRetrieveStep(PLUGIN, "Create").GetAttribute("SdkMessageProcessingStepId"),
                account.SDKMessageStepsNoSandBox.CreateOrRetrieveStep(PLUGIN, "Create").GetAttribute("SdkMessageProcessingStepId"));
        }

        [Fact]
        public void ADeletedButtonAndLinkAreGoneFromTheNextExport()
        {
            SaveConfiguration();
            MsCrmExportedSolution solution = ConfigSolution.GetConfigSolution(connection);
            CustomizationEntity account = solution.Customization.Entities["account"];
            account.Grid.RetrieveGroup().RetrieveButton(GRIDBUTTON).Delete();
            account.NavBar.RetrieveProductLink(NAVBARLINK).Delete();
            Assert.True(solution.ImportAsProtected(false));

            account = ConfigSolution.GetConfigSolution(connection).Customization.Entities["account"];
            // With its only button deleted, the grid group itself is absent from the next export.
            Assert.Null(account.Grid.RetrieveGroup());
            Assert.Null(account.NavBar.RetrieveProductLink(NAVBARLINK));
            // The form button was not touched and survives.
            Assert.NotNull(account.Form.RetrieveGroup().RetrieveButton(FORMBUTTON));
        }

        [Fact]
        public void AButtonIdHoldsOneControlAndItsCommandNeedsTheRulesOfItsRoles()
        {
            MsCrmExportedSolution solution = SaveConfiguration();
            CustomActionGroupGrid grid = solution.Customization.Entities["account"].Grid.CreateOrRetrieveGroup();
            grid.CreateOrRetrieveButton(GRIDBUTTON + ".custom.A", eEnableRoles.AtLeastOne, eDisplayRoles.OUTLOOK);
            grid.CreateOrRetrieveButton(GRIDBUTTON + ".custom.B", eEnableRoles.AtLeastOne, eDisplayRoles.CRM);
            // Creating a split button under the existing grid button's id makes that id hold the
            // split button, as the next line checks.
            Assert.IsType<SplitButton>(grid.CreateOrRetrieveSplitButton(GRIDBUTTON, eEnableRoles.AtLeastOne, eDisplayRoles.WEB));
            Assert.IsType<SplitButton>(grid.RetrieveButton(GRIDBUTTON));
            // Three controls share the GRIDBUTTON prefix: the split button, .custom.A and
            // .custom.B.
            Assert.Equal(3, grid.RetrieveButtons(GRIDBUTTON).Count);
            grid.RetrieveButton(GRIDBUTTON + ".custom.A").Delete();
            // DeleteNoCascade removes the split button's control but keeps its command definition,
            // as the command list below shows.
            grid.RetrieveButton(GRIDBUTTON).DeleteNoCascade();
            solution.ImportAsProtected(false);

            XmlDocument customizations = new XmlDocument();
            // The imported zip is read back directly; its customizations.xml holds each entity's
            // ribbon.
            using (ZipArchive zip = ZipFile.OpenRead(solution.ImportedFromPath))
            {
                customizations.Load(zip.GetEntry("customizations.xml").Open());
            }
            XmlNode ribbon = customizations.SelectSingleNode("//Entity[Name='account']/RibbonDiffXml");
            // Returns the Id attribute of each element the XPath selects under the account's
            // RibbonDiffXml, in document order.
            Func<string, string[]> ids = path => ribbon.SelectNodes(path).OfType<XmlElement>().Select(e => e.GetAttribute("Id")).ToArray();
            // Only .custom.B remains as a control in the grid group.
            Assert.Equal(new[] { GRIDBUTTON + ".custom.B" }, ids("CustomActions/CustomAction/CommandUIDefinition/Group[@Id='belmetix.dcp.grid.account.Group']/Controls/*"));
            // The deleted button's command went with it; the split button's stays for a control of another kind.
            Assert.Equal(new[] { GRIDBUTTON + ".Command", FORMBUTTON + ".Command", GRIDBUTTON + ".custom.B.Command" }, ids("CommandDefinitions/CommandDefinition"));
            // .custom.B was created with AtLeastOne alone, so its command has just that enable
            // rule.
            Assert.Equal(new[] { "belmetix.dcp.EnableRule.AtLeastOne" }, ids("CommandDefinitions/CommandDefinition[@Id='" + GRIDBUTTON + ".custom.B.Command']/EnableRules/EnableRule"));
            // Its display role CRM adds no display rule to its command.
            Assert.Empty(ids("CommandDefinitions/CommandDefinition[@Id='" + GRIDBUTTON + ".custom.B.Command']/DisplayRules/DisplayRule"));
            // Each rule is defined once; the Outlook rule no command needs any more is gone.
            Assert.Equal(new[] { "belmetix.dcp.EnableRule.AtLeastOne", "belmetix.dcp.EnableRule.OrganizationOwned", "belmetix.dcp.EnableRule.MobileExpress" }, ids("RuleDefinitions/EnableRules/EnableRule"));
            // The single remaining display rule is WEB.
            Assert.Equal(new[] { "belmetix.dcp.DisplayRule.WEB" }, ids("RuleDefinitions/DisplayRules/DisplayRule"));
            // The AtLeastOne rule is a selection-count rule with a minimum of one selected record.
            Assert.Equal("1", ribbon.SelectSingleNode("RuleDefinitions/EnableRules/EnableRule/SelectionCountRule/@Minimum").Value);
        }
    }
}
