/*
 * Keeps two checkbox trees and a set of editing dialogs in step with the shared SettingsController
 * singleton, and calls SharePoint's SiteData and Sites web services. In the entity tree, checking
 * a parent cascades to its children and a child's change recomputes its parent. Each processed
 * check then rebuilds or removes every entity's document-summary XML in the settings. The folder
 * tree only cascades; SaveLineItemCountTree turns it into the line-item-count XML, and the closing
 * handler calls that. The list and credential dialogs are filled from the settings and write their
 * result back only on OK, while setting-bound controls are wired once, recursively, and then write
 * their values into the same-named SettingsController property through reflection.
 */
#region

using System;
using System.Reflection;
using System.Windows.Forms;
using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.SitesSvc;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.BrimeZa;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using DocumentsCorePackServerConfig.SiteDataSvc;
using DocumentsCorePackServerConfig.LineItemCount.XMLConfigurationTool;
using MemberDebugLogger = ALVORIA.CrmDataProvider.BrimeZa.MemberDebugger;

#endregion

namespace DocumentsCorePackServerConfig.Forms
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Rebuilds the tree's check state from the stored document summaries. For each stored
        /// entry, it finds the top-level node whose Name equals the key; Nodes.Find with false
        /// searches only direct children. It then checks each child named by a Name attribute under
        /// the document's first child node and expands that child's parent. These programmatic
        /// checks raise AfterCheck with Action Unknown, so OnEntityAfterCheck ignores them while
        /// isSelectingAll is false, and nothing cascades or rewrites the settings.
        /// </summary>
        private void RestoreCheckedNodes()
        {
            foreach (KeyValuePair<string, XmlDocument> pair in SettingsController.Instance.DocumentSummarySettings)
            {
                TreeNode[] tnl = entityTree.Nodes.Find(pair.Key, false);

                if (tnl.Length > 0)
                {
                    foreach (XmlNode node in pair.Value.ChildNodes[0].ChildNodes)
                    {
                        XmlAttribute xa = node.Attributes["Name"];

                        if (xa != null)
                        {
                            TreeNode[] subNodes = tnl[0].Nodes.Find(xa.Value, false);

                            if (subNodes.Length > 0)
                            {
                                subNodes[0].Checked = true;
                                subNodes[0].Parent.Expand();
                            }
                        }
                    }
                }
            }

            // Second pass: a parent is checked only when all its children are. With 3 of 3 checked
            // it ends up checked, with 2 of 3 unchecked, and a parent with no children counts 0 of
            // 0 and ends up checked.
            foreach (TreeNode mainNode in entityTree.Nodes)
            {
                int checkedCounter = 0;

                foreach (TreeNode tnl in mainNode.Nodes)
                {
                    if (tnl.Checked)
                    {
                        checkedCounter++;
                    }
                }

                // all child elements are checked so parent should be too
                if (checkedCounter == mainNode.Nodes.Count)
                {
                    mainNode.Checked = true;
                }
                else
                {
                    mainNode.Checked = false;
                }
            }
        }

        /// <summary>
        /// Acts only when the box becomes checked; clearing it leaves the tree as it is.
        /// isSelectingAll makes OnEntityAfterCheck process these programmatic checks, so each
        /// parent's check cascades to its children and re-runs the full settings rebuild, once per
        /// top-level node.
        /// </summary>
        private void SelectAllEntities(object sender, EventArgs e)
        {
            if (selectAllEntitiesCheckBox.Checked)
            {
                isSelectingAll = true;

                foreach (TreeNode mainNode in entityTree.Nodes)
                {
                    mainNode.Checked = true;
                    mainNode.Expand();
                }

                // Reset so that later programmatic checks, such as those in RestoreCheckedNodes
                // and the parent updates in OnEntityAfterCheck, are ignored again.
                isSelectingAll = false;
            }
        }

        /// <summary>
        /// Ignores programmatic changes (Action Unknown) unless select-all is running. This keeps
        /// the parent update made below from cascading back onto the children.
        /// </summary>
        private void OnEntityAfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Action == TreeViewAction.Unknown && !isSelectingAll)
            {
                return;
            }

            // A top-level node pushes its state to every child. The handler is detached around
            // each assignment so the child's AfterCheck does not re-enter this method and repeat
            // the rebuild once per child.
            if (e.Node.Level == 0)
            {
                foreach (TreeNode node in e.Node.Nodes)
                {
                    entityTree.AfterCheck -= OnEntityAfterCheck;
                    node.Checked = e.Node.Checked;
                    entityTree.AfterCheck += OnEntityAfterCheck;
                }

                if (e.Node.Checked)
                {
                    e.Node.Expand();
                }
            }
            else
            {
                // The parent's resulting AfterCheck is programmatic and ignored. So unchecking one
                // of three children unchecks the parent without also unchecking the other two.
                int checkedCounter = 0;

                foreach (TreeNode node in e.Node.Parent.Nodes)
                {
                    if (node.Checked)
                    {
                        checkedCounter++;
                    }
                }

                // all child elements are checked so parent should be too
                if (checkedCounter == e.Node.Parent.Nodes.Count)
                {
                    e.Node.Parent.Checked = true;
                }
                else
                {
                    e.Node.Parent.Checked = false;
                }
            }

            XmlDocument xmlConfig;

            // Rebuilds the settings for every entity, not only the one clicked. An entity with at
            // least one checked child gets a fresh summary, built from all its child nodes and
            // stored under its LogicalName. Assumes every top-level node's Tag holds its
            // EntityMetadata.
            foreach (TreeNode tnl in entityTree.Nodes)
            {
                bool hasCheckedNode = false;

                foreach (TreeNode tn in tnl.Nodes)
                {
                    if (tn.Checked)
                    {
                        hasCheckedNode = true;
                        break;
                    }
                }

                if (hasCheckedNode)
                {
                    xmlConfig = BuildDocumentSummary(tnl.Tag as EntityMetadata, tnl.Nodes);

                    if (DebugFlags.IsActive())
                    {
                        ManagedConnection.Instance.DebugMsg(string.Format("get xml for: {0} \\ {1}", (tnl.Tag as EntityMetadata).LogicalName, xmlConfig));
                    }

                    SettingsController.Instance.DocumentSummarySettings.Add((tnl.Tag as EntityMetadata).LogicalName, xmlConfig, true);
                }
                else
                {
                    // An entity with no checked child is removed from the settings only when its
                    // metadata's IsManaged is true; otherwise any stored entry stays in place.
                    if ((tnl.Tag as EntityMetadata).IsManaged.Value)
                    {
                        if (DebugFlags.IsActive())
                        {
                            ManagedConnection.Instance.DebugMsg("remove entity: " + (tnl.Tag as EntityMetadata).LogicalName);
                        }

                        SettingsController.Instance.DocumentSummarySettings.Remove((tnl.Tag as EntityMetadata).LogicalName);
                    }
                }
            }
        }

        /// <summary>
        /// The dialog receives a copy of the display attributes. The shared list is replaced only
        /// when the dialog returns OK, so Cancel leaves it untouched.
        /// </summary>
        private void EditDisplayAttributes(object sender, EventArgs e)
        {
            DisplayAttributeForm seDisplayAttribute = new DisplayAttributeForm(false);
            seDisplayAttribute.Text = "Select Display Attribute for Entities";
            seDisplayAttribute.EntityAttributes.Clear();
            seDisplayAttribute.EntityAttributes.AddRange(SettingsController.Instance.DocumentSummaryDisplayAttribute);

            if (seDisplayAttribute.ShowDialog() == DialogResult.OK)
            {
                SettingsController.Instance.DocumentSummaryDisplayAttribute.Clear();
                SettingsController.Instance.DocumentSummaryDisplayAttribute.AddRange(seDisplayAttribute.EntityAttributes);
            }
        }

        /// <summary>
        /// Any exception from creating the counter or the runner is shown to the user as the same
        /// "save first" warning. Details go to the debug log only when debugging is active and the
        /// message is non-empty.
        /// </summary>
        private void RunLineItemCount(object sender, EventArgs e)
        {
            try
            {
                IXmlConfigSource lineItemCounter = new LineItemCounter();

                new LineItemCountRunner(lineItemCounter);
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(ex.Message) && DebugFlags.IsActive())
                {
                    ManagedConnection.Instance.DebugMsg(ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // The main form is taken out of topmost so the warning box is not hidden behind
                // it. Afterwards it is set topmost again, whatever its state was before.
                Application.OpenForms["MainForm"].TopMost = false;

                MessageBox.Show(@"LineItemCount (Account) changes must be saved, before you can use LineItemCount!",
                    @"ERROR", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                Application.OpenForms["MainForm"].TopMost = true;
            }
        }

        /// <summary>
        /// Unlike SelectAllEntities, this sets the children explicitly: the parent's programmatic
        /// check has Action Unknown, which OnFolderAfterCheck ignores, so it would not cascade.
        /// Clearing the box changes nothing.
        /// </summary>
        private void SelectAllFolders(object sender, EventArgs e)
        {
            if (selectAllFoldersCheckBox.Checked)
            {
                foreach (TreeNode nodes_mainNode in entitiesTreeView.Nodes)
                {
                    nodes_mainNode.Checked = true;
                    nodes_mainNode.Expand();

                    // check sub nodes too
                    foreach (TreeNode subNode in nodes_mainNode.Nodes)
                    {
                        subNode.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        ///     Should handle user checking/unchecking nodes and expanding them.
        /// </summary>
        private void OnFolderAfterCheck(object sender, TreeViewEventArgs e)
        {
            // Programmatic checks are ignored, including the parent updates made below and those
            // from SelectAllFolders; only user clicks cascade. Unlike the entity tree, nothing is
            // written to the settings here.
            if (e.Action == TreeViewAction.Unknown)
            {
                return;
            }

            // Same cascade as in the entity tree: the handler is detached around each child
            // assignment so the children's events do not re-enter.
            if (e.Node.Level == 0)
            {
                foreach (TreeNode node in e.Node.Nodes)
                {
                    // disable trigger on afterCheck
                    entitiesTreeView.AfterCheck -= OnFolderAfterCheck;
                    node.Checked = e.Node.Checked;
                    // reenable trigger on afterCheck
                    entitiesTreeView.AfterCheck += OnFolderAfterCheck;
                }

                if (e.Node.Checked)
                {
                    e.Node.Expand();

                    return;
                }
            }
            else
            {
                // The parent is checked only when all siblings are; its own AfterCheck is
                // programmatic and therefore ignored.
                int checkedCounter = 0;

                foreach (TreeNode node in e.Node.Parent.Nodes)
                {
                    if (node.Checked)
                    {
                        checkedCounter++;
                    }
                }

                // all child elements are checked so parent should be too
                if (checkedCounter == e.Node.Parent.Nodes.Count)
                {
                    e.Node.Parent.Checked = true;
                }
                else
                {
                    e.Node.Parent.Checked = false;
                }
            }
        }

        /// <summary>
        /// Takes the tree into the LineItemCountXML setting: a DocumentSummary for each entity
        /// with a checked relationship, built as the Document Summary's are. Before the settings are
        /// loaded (or when the load failed) the tree is empty and the setting absent: nothing is taken.
        /// </summary>
        private void SaveLineItemCountTree()
        {
            // The break limits each entity to one DocumentSummary, added at its first checked
            // relationship; the summary is built from all of that entity's child nodes.
            XmlDocument lineItemCount = new XmlDocument();
            lineItemCount.AppendChild(lineItemCount.CreateElement("LineItemCount"));
            foreach (TreeNode entityNode in entitiesTreeView.Nodes)
            {
                foreach (TreeNode relationshipNode in entityNode.Nodes)
                {
                    if (relationshipNode.Checked)
                    {
                        // ImportNode is needed because the summary's root belongs to a different
                        // XmlDocument, and AppendChild rejects nodes created by another document.
                        lineItemCount.DocumentElement.AppendChild(lineItemCount.ImportNode(BuildDocumentSummary(entityNode.Tag as EntityMetadata, entityNode.Nodes).DocumentElement, true));
                        break;
                    }
                }
            }
            // With a stored setting and nothing checked now, the setting becomes an empty
            // LineItemCount root. With no stored setting and nothing checked, it stays absent.
            if (lineItemCount.DocumentElement.HasChildNodes || SettingsController.Instance.LineItemCountSettings?.DocumentElement != null)
            {
                SettingsController.Instance.LineItemCountSettings = lineItemCount;
            }
        }

        /// <summary>
        ///     Show user control to enter user name and password
        /// </summary>
        private bool ShowPluginCredentialsDialog()
        {
            CredentialForm managementForm = null;

            if (string.IsNullOrEmpty(SettingsController.Instance.PluginUser) || string.IsNullOrEmpty(SettingsController.Instance.PluginPassword) || string.IsNullOrEmpty(SettingsController.Instance.PluginDomain))
            {
                managementForm = new CredentialForm();
            }
            else
            {
                managementForm = new CredentialForm(SettingsController.Instance.PluginUser, SettingsController.Instance.PluginPassword, SettingsController.Instance.PluginDomain);
            }

            if (managementForm.ShowDialog(this) == DialogResult.Cancel)
            {
                return false;
            }

            SettingsController.Instance.PluginUser = managementForm.User;
            SettingsController.Instance.PluginPassword = managementForm.Password;
            SettingsController.Instance.PluginDomain = managementForm.Domain;

            pluginUserLink.Text = SettingsController.Instance.PluginDomain + @"\" + SettingsController.Instance.PluginUser;

            return true;
        }

        private void OnPluginUserLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The result is not used here; the dialog method has already updated the link text.
            ShowPluginCredentialsDialog();
        }

        private void OnSpsUserLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Same flow as ShowPluginCredentialsDialog, applied to the SharePoint account values
            // and their link, with nothing returned.
            CredentialForm managementForm = null;

            if (string.IsNullOrEmpty(SettingsController.Instance.SpsUser) || string.IsNullOrEmpty(SettingsController.Instance.SpsPassword) || string.IsNullOrEmpty(SettingsController.Instance.SpsDomain))
            {
                managementForm = new CredentialForm();
            }
            else
            {
                managementForm = new CredentialForm(SettingsController.Instance.SpsUser, SettingsController.Instance.SpsPassword, SettingsController.Instance.SpsDomain);
            }

            if (managementForm.ShowDialog(this) == DialogResult.Cancel)
            {
                return;
            }

            SettingsController.Instance.SpsUser = managementForm.User;
            SettingsController.Instance.SpsPassword = managementForm.Password;
            SettingsController.Instance.SpsDomain = managementForm.Domain;

            spsUserLink.Text = SettingsController.Instance.SpsDomain + @"\" + SettingsController.Instance.SpsUser;
        }

        private void EditSubFolderSettings(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The shared list is handed to the dialog's Subfolders property; on OK, its contents
            // are replaced with what Subfolders then returns.
            SubfolderConfigForm subfolderForm = new SubfolderConfigForm();
            subfolderForm.Subfolders = SettingsController.Instance.SubFolderSettings;

            if (subfolderForm.ShowDialog() == DialogResult.OK)
            {
                SettingsController.Instance.SubFolderSettings.Clear();
                SettingsController.Instance.SubFolderSettings.AddRange(subfolderForm.Subfolders);
            }
        }

        /// <summary>
        ///     Show user control to enter user name and password
        /// </summary>
        private bool ShowDirectorySecurityDialog()
        {
            CredentialForm managementForm = null;

            if (string.IsNullOrEmpty(SettingsController.Instance.DirectorySecurityUser)
                || string.IsNullOrEmpty(SettingsController.Instance.DirectorySecurityPassword)
                || string.IsNullOrEmpty(SettingsController.Instance.DirectorySecurityDomain))
            {
                managementForm = new CredentialForm();
            }
            else
            {
                managementForm = new CredentialForm(SettingsController.Instance.DirectorySecurityUser, SettingsController.Instance.DirectorySecurityPassword, SettingsController.Instance.DirectorySecurityDomain);
            }

            if (managementForm.ShowDialog(this) == DialogResult.Cancel)
            {
                return false;
            }

            SettingsController.Instance.DirectorySecurityUser = managementForm.User;
            SettingsController.Instance.DirectorySecurityPassword = managementForm.Password;
            SettingsController.Instance.DirectorySecurityDomain = managementForm.Domain;
            directorySecurityButton.Text = SettingsController.Instance.DirectorySecurityDomain + @"\" + SettingsController.Instance.DirectorySecurityUser;

            return true;
        }

        private void OnDirectorySecurityButtonClicked(object sender, EventArgs e)
        {
            // Forwards the click to UpdateSettingsControlStates with this button as sender and a
            // fresh EventArgs.
            UpdateSettingsControlStates(sender, new EventArgs());
        }

        private void EditBusinessUnitFolders(object sender, EventArgs e)
        {
            // Same copy-in, copy-back-on-OK pattern. The dialog also receives the installation
            // directory.
            BusinessUnitFolderDialog selectFolderView = new BusinessUnitFolderDialog( AppContext.Instance.InstallationDirectory );
            selectFolderView.Text = @"Select folder for business units";

            selectFolderView.FolderOverrides.Clear();
            selectFolderView.FolderOverrides.AddRange(SettingsController.Instance.FxBusinessUnitSpecificFolders);

            if (selectFolderView.ShowDialog() == DialogResult.OK)
            {
                SettingsController.Instance.FxBusinessUnitSpecificFolders.Clear();
                SettingsController.Instance.FxBusinessUnitSpecificFolders.AddRange(selectFolderView.FolderOverrides);
            }
        }

        private void StripServerPrefix(object sender, EventArgs e)
        {
            if (sender is TextBox && (sender as TextBox).Name == @"tbSpServer")
            {
                if ((sender as TextBox).Text.EndsWith(@":80"))
                {
                    (sender as TextBox).Text = (sender as TextBox).Text.Replace(@":80", string.Empty);
                }

                if ((sender as TextBox).Text.StartsWith(@"http://"))
                {
                    (sender as TextBox).Text = (sender as TextBox).Text.Replace(@"http://", string.Empty);
                }

                if ((sender as TextBox).Text.StartsWith(@"https://"))
                {
                    (sender as TextBox).Text = (sender as TextBox).Text.Replace(@"https://", string.Empty);
                }
            }
        }

        private void PickRootDocumentSite(object sender, EventArgs e)
        {
            // The server name is compared only with the empty string. The URL chosen in the dialog
            // goes into the root site box on OK.
            if (SettingsController.Instance.SPSServerName != string.Empty)
            {
                SiteSelectionDialog selectSiteForm = new SiteSelectionDialog(SettingsController.Instance.SPSServerName,SettingsController.Instance.SpsHttps,AppContext.CertificatePath, AppContext.Instance.InstallationDirectory);
                selectSiteForm.Text = @"Select Root Document Site";

                if (selectSiteForm.ShowDialog() == DialogResult.OK)
                {
                    rootSiteTextBox.Text = selectSiteForm.SpsUrl;
                }
            }
            else
            {
                MessageBox.Show(this, @"Please specify the SharePoint-Servername", @"ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Fills the template combo from the Sites service in the language of the configured site
        /// and selects the first entry. Failures are logged, with the whole inner-exception chain,
        /// only while debugging is active. They are rethrown only when ThrowExceptions says so;
        /// otherwise they are swallowed.
        /// </summary>
        [MethodName("btnRefreshSpTemplates_Click")]
        private void RefreshSharePointTemplates(object sender, EventArgs e)
        {
            MemberDebugLogger logger = null;

            if (DebugFlags.IsActive())
            {
                logger = DebugFlags.GetDebugContext().StartMemberDebugging("btnRefreshSpTemplates_Click", null);
            }

            try
            {
                Template[] templates;

                try
                {
                    // The LCID comes from a separate SiteData call made first; each read of
                    // SitesService builds a new proxy.
                    SitesService.GetSiteTemplates( GetSharePointLCID(), out templates );

                    listComboBox.Items.Clear();

                    foreach (Template template in templates)
                    {
                        listComboBox.Items.Add(new SharePointSiteItem(template));
                    }

                    // Assumes the service returned at least one template.
                    listComboBox.SelectedIndex = 0;

                    if (DebugFlags.IsActive() && logger != null)
                    {
                        logger.Information("finished");
                    }
                }
                catch (Exception ex)
                {
                    if (DebugFlags.IsActive() && logger != null)
                    {
                        logger.Error(ex);

                        for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                        {
                            logger.InnerError(inner);
                        }

                        logger.LastException = ex;
                    }

                    // When exceptions are not rethrown, the combo keeps whatever state it reached,
                    // which is already empty if the failure came after Items.Clear.
                    if (DebugFlags.ThrowExceptions())
                    {
                        throw;
                    }

                    if (DebugFlags.IsActive() && logger != null)
                    {
                        logger.Information("ExceptionHandling returning");
                    }
                }
            }
            finally
            {
                if (DebugFlags.IsActive() && logger != null)
                {
                    logger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Reads the language of the web at the configured server through the SiteData service; all
        /// other out values of GetWeb are discarded. Falls back to 1033 when the call fails and
        /// exceptions are not rethrown.
        /// </summary>
        [MethodName("GetSharePointLCID")]
        private uint GetSharePointLCID()
        {
            MemberDebugLogger logger = null;

            if (DebugFlags.IsActive())
            {
                logger = DebugFlags.GetDebugContext().StartMemberDebugging("GetSharePointLCID", null);
            }

            // returnValue only carries text for the debug log. The finally block runs after either
            // return and hands it to StopMemberDebugging.
            string returnValue = "";
            uint lcid = 1033; //english

            try
            {
                _sWebMetadata wMetadata;
                _sWebWithTime[] webs;
                _sListWithTime[] lists;
                _sFPUrl[] fpUrlList;
                string regionalSettings;
                string[] webTemplates;
                string[] contenttypes;

                try
                {
                    SiteDataService.GetWeb(out wMetadata, out webs, out lists, out fpUrlList, out regionalSettings, out webTemplates, out contenttypes);

                    lcid = wMetadata.Language;

                    if (DebugFlags.IsActive() && logger != null)
                    {
                        returnValue = "finished with " + lcid;
                    }

                    return lcid;
                }
                catch (Exception ex)
                {
                    if (DebugFlags.IsActive() && logger != null)
                    {
                        logger.Error(ex);

                        for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                        {
                            logger.InnerError(inner);
                        }

                        logger.LastException = ex;
                    }

                    if (DebugFlags.ThrowExceptions())
                    {
                        throw;
                    }

                    if (DebugFlags.IsActive() && logger != null)
                    {
                        returnValue = "ExceptionHandling returning defaultValue of " + 1033;
                    }

                    return 1033;
                }
            }
            finally
            {
                if (DebugFlags.IsActive() && logger != null)
                {
                    logger.StopMemberDebugging(returnValue);
                }
            }
        }

        public SiteDataSvc.SiteData SiteDataService
        {
            get
            {
                SiteDataSvc.SiteData SiteData = new SiteDataSvc.SiteData();
                string protocol = @"http://";

                if (SettingsController.Instance.SpsHttps)
                {
                    protocol = @"https://";

                    X509Certificate clientCert = X509Certificate.CreateFromCertFile( AppContext.CertificatePath );
                    SiteData.ClientCertificates.Add(clientCert);
                }

                SiteData.Url = protocol + SettingsController.Instance.SPSServerName + @"/_vti_bin/SiteData.asmx";
                SiteData.Credentials = SettingsController.Instance.SharePointCredentials;

                return SiteData;
            }
        }

        /// <summary>
        /// Built the same way as SiteDataService, but pointing at Sites.asmx.
        /// </summary>
        public SitesSvc.Sites SitesService
        {
            get
            {
                SitesSvc.Sites SiteData = new SitesSvc.Sites();
                string protocol = @"http://";

                if (SettingsController.Instance.SpsHttps)
                {
                    protocol = @"https://";

                    X509Certificate clientCert = X509Certificate.CreateFromCertFile( AppContext.CertificatePath );
                    SiteData.ClientCertificates.Add(clientCert);
                }

                SiteData.Url = protocol + SettingsController.Instance.SPSServerName + @"/_vti_bin/Sites.asmx";
                SiteData.Credentials = SettingsController.Instance.SharePointCredentials;

                return SiteData;
            }
        }

        /// <summary>
        /// The dialog gets a copy of the entity-specific site configurations, plus the keys of the
        /// existing site relations as ProcessedEntities. Only the configurations are written back,
        /// and only on OK.
        /// </summary>
        private void EditEntitySpecificSites(object sender, EventArgs e)
        {
            EntitySpecificSitesDialog settingsEntitySitesConfig = new EntitySpecificSitesDialog();
            settingsEntitySitesConfig.Text = "Select Entity Specific Sites";

            settingsEntitySitesConfig.SiteConfigurations.Clear();
            settingsEntitySitesConfig.SiteConfigurations.AddRange(SettingsController.Instance.SpsSitesEntitySpecificConfiguration);

            foreach (KeyValuePair<string, string> pair in SettingsController.Instance.SpsSitesRelations)
            {
                settingsEntitySitesConfig.ProcessedEntities.Add(pair.Key);
            }

            if (settingsEntitySitesConfig.ShowDialog() == DialogResult.OK)
            {
                SettingsController.Instance.SpsSitesEntitySpecificConfiguration.Clear();
                SettingsController.Instance.SpsSitesEntitySpecificConfiguration.AddRange(settingsEntitySitesConfig.SiteConfigurations);
            }
        }

        private void EditEntityRelationships(object sender, EventArgs e)
        {
            // Mirror of EditEntitySpecificSites: the relations are edited with the
            // site-configuration entity names supplied, and only the relations are written back on
            // OK.
            EntityRelationshipDialog entitySitesRelation = new EntityRelationshipDialog();
            entitySitesRelation.Text = "Select Entity Relationship";
            entitySitesRelation.Relations.Clear();
            entitySitesRelation.Relations.AddRange(SettingsController.Instance.SpsSitesRelations);

            foreach (KeyValuePair<string, DocumentsCorePackServerConfig.Classes.EntitySpecificSiteConfigurationHelper> pair in SettingsController.Instance.SpsSitesEntitySpecificConfiguration)
            {
                entitySitesRelation.EntityNames.Add(pair.Key);
            }

            if (entitySitesRelation.ShowDialog(this) == DialogResult.OK)
            {
                SettingsController.Instance.SpsSitesRelations.Clear();
                SettingsController.Instance.SpsSitesRelations.AddRange(entitySitesRelation.Relations);
            }
        }

        private void EditEntitySiteNames(object sender, EventArgs e)
        {
            // Same copy-in, copy-back-on-OK pattern for the per-entity site names.
            EntitySiteNameDialog entitySitesName = new EntitySiteNameDialog();
            entitySitesName.Text = "Select Entity Site Name";
            entitySitesName.SiteEntityName.Clear();
            entitySitesName.SiteEntityName.AddRange( SettingsController.Instance.SpsSitesEntityName );

            if (entitySitesName.ShowDialog(this) == DialogResult.OK)
            {
                SettingsController.Instance.SpsSitesEntityName.Clear();
                SettingsController.Instance.SpsSitesEntityName.AddRange(entitySitesName.SiteEntityName);
            }
        }

        /// <summary>
        /// Outside uninstall mode, the two trees are first pulled into the settings, before
        /// HasChanged is checked and before any save. Yes saves and cancels this close, so the form
        /// stays open. Cancel keeps it open. No closes without saving.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            string saveMessageBoxMessage = @"You have unsaved changes. Would you like to save these changes?";

            if (!AppContext.IsUninstallSettings)
            {
                SavePrintInWordEntities();
                SaveLineItemCountTree();
            }

            if (SettingsController.Instance.HasChanged)
            {
                DialogResult dr = MessageBox.Show(this, saveMessageBoxMessage, @"Save Settings?",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (dr == DialogResult.Yes)
                {
                    SaveAllSettings( this, new EventArgs() );
                    e.Cancel = true;
                    return;
                }

                if (dr == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // The singleton outlives the form, so its handlers are detached once closing proceeds.
            // This keeps a closed form from staying subscribed to it.
            SettingsController.Instance.SettingsLoaded -= Instance_SettingsLoaded;
            SettingsController.Instance.SettingsNotLoaded -= Instance_SettingsNotLoaded;
            SettingsController.Instance.SettingsSaved -= Instance_SettingsSaved;
            SettingsController.Instance.SettingsNotSaved -= Instance_SettingsNotSaved;
            SettingsController.Instance.SaveRequirementsNotFulfilled -= Instance_SaveRequirementsNotFulfilled;
            SettingsController.Instance.UpdateProgress -= Instance_UpdateProgress;
            SettingsController.Instance.TemplateImportFailed -= Instance_TemplateImportFailed;
            MessageDialogs.RemoveRequestHandler(ShowMessageDialog);
        }

        /// <summary>
        /// Walks the control tree depth-first and hooks the three advanced control types to
        /// OnSettingControlChanged. Only containers that are not one of these types are descended
        /// into. Every call adds the handlers again, so wiring the same tree twice makes each
        /// change write twice.
        /// </summary>
        private void WireChangeHandlers( Control control )
        {
            foreach (Control itemCtrl in control.Controls)
            {
                if (itemCtrl is AdvancedCheckBox)
                {
                    (itemCtrl as AdvancedCheckBox).CheckedChanged += OnSettingControlChanged;
                }
                else if (itemCtrl is AdvancedTextBox)
                {
                    (itemCtrl as AdvancedTextBox).TextChanged += OnSettingControlChanged;
                }
                else if (itemCtrl is AdvancedComboBox)
                {
                    (itemCtrl as AdvancedComboBox).SelectedIndexChanged += OnSettingControlChanged;
                }
                else if (itemCtrl.Controls.Count > 0)
                {
                    WireChangeHandlers( itemCtrl );
                }
            }
        }

        /// <summary>
        /// Writes the changed control's value into the public instance SettingsController property
        /// whose name equals the control's SettingName. For example, a check box with SettingName
        /// "SpsHttps" sets SettingsController.Instance.SpsHttps to its Checked value. A name with
        /// no matching property is ignored. Any failure in SetValue, such as a value of the wrong
        /// type, is swallowed and leaves the setting unchanged.
        /// </summary>
        private void OnSettingControlChanged( object sender, EventArgs e )
        {
            if (sender is AdvancedCheckBox)
            {
                AdvancedCheckBox control = sender as AdvancedCheckBox;
                var property = typeof (SettingsController).GetProperty(control.SettingName, BindingFlags.Public | BindingFlags.Instance);

                if (property != null)
                {
                    try
                    {
                        property.SetValue(SettingsController.Instance, control.Checked, null);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (sender is AdvancedTextBox)
            {
                AdvancedTextBox control = sender as AdvancedTextBox;
                var property = typeof (SettingsController).GetProperty(control.SettingName, BindingFlags.Public | BindingFlags.Instance);

                if (property != null)
                {
                    try
                    {
                        property.SetValue(SettingsController.Instance, control.Text, null);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (sender is AdvancedComboBox)
            {
                AdvancedComboBox control = sender as AdvancedComboBox;
                var property = typeof (SettingsController).GetProperty(control.SettingName, BindingFlags.Public | BindingFlags.Instance);

                if (property != null)
                {
                    try
                    {
                        // For site template items, the template's Name is stored rather than the
                        // display text; other items are stored via ToString(). A null SelectedItem
                        // throws here, and the empty catch swallows it.
                        if (control.SelectedItem is SharePointSiteItem)
                        {
                            property.SetValue(SettingsController.Instance, (control.SelectedItem as SharePointSiteItem).Template.Name, null);
                        }
                        else
                        {
                            property.SetValue(SettingsController.Instance, control.SelectedItem.ToString(), null);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
