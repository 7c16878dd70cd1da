/*
 * Fills the main configuration form from the stored settings and the CRM metadata, and holds the
 * helpers that turn form state back into settings and XML. LoadForm builds the entity trees and
 * grids, copies each setting into its control, then enables the form, wires change handlers and
 * refreshes control states, in that order. SavePrintInWordEntities writes the grid's check boxes
 * back into the shared settings list. BuildDocumentSummary and AppendCheckedEntities produce XML
 * with FetchXML queries carried in CDATA sections, ExecuteWebRequest fetches a URL with repeated
 * retries, and SaveAllSettings moves saving onto the form's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Net;
using Microsoft.Xrm.Sdk.Metadata;
using DocumentsCorePackServerConfig.Classes;

namespace DocumentsCorePackServerConfig.Forms
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Reads AppContext, the CRM metadata and SettingsController without null checks, so all of
        /// them must be ready before this runs. passedInit stays true while the controls are being
        /// filled and goes back to false only at the end.
        /// </summary>
        private void LoadForm()
        {
            this.passedInit = true;

            // The progress bar is shown full and the init timer is stopped, so no further timer
            // ticks arrive while the form is being filled.
            progressBar.Value = progressBar.Maximum;
            tmrInit.Stop();

            //title form
            this.Text = "DocumentsCorePack Server Config v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major + "." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor + " // " + AppContext.Instance.ManagedConnection.InitParameters.OrganisationFriendlyName + " @ " + AppContext.Instance.ManagedConnection.InitParameters.CrmDiscoveryName;

            //load entity trees
            LoadEntityTree(entityTree);
            // Both tree views are filled from the same metadata first, and only then are checked
            // nodes and line item counts restored, so the nodes those calls work on already exist.
            LoadEntityTree(entitiesTreeView);
            RestoreCheckedNodes();
            RestoreLineItemCountTree();

            // Debug messages are written only when DebugMode is on, and they trace each load step.
            if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
            {
                ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("MainForm for insert entities into dw");
            }

            // Each customizable entity with a localized display name gets one row in the
            // print-in-word grid and one row in the template filter grid.
            foreach (Microsoft.Xrm.Sdk.Metadata.EntityMetadata entity in AppContext.Instance.CrmMetadata.CustomizeableEntities)
            {
                // Entities with no display name in the user's language get no row, so they cannot
                // get a print button on this screen.
                if (entity.DisplayName != null && entity.DisplayName.UserLocalizedLabel != null)
                {
                    if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
                    {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("EntityAttribute found: " + entity.SchemaName);
                    }

                    int row = 0;
                    // Insert(0, 1) adds one row at the top, so the new row is always at index 0,
                    // which is why row is fixed at 0. The rows end up in reverse metadata order
                    // until the sort below.
                    dataGridViewEntities.Rows.Insert(0, 1);
                    dataGridViewEntities.Rows[row].Cells[colDisplayNameEntities.Index].Value = entity.DisplayName.UserLocalizedLabel.Label;
                    dataGridViewEntities.Rows[row].Cells[colLogicalNameEntities.Index].Value = entity.LogicalName;

                    // The check box is set only when the lowercased logical name is in
                    // PrintInWordButtonEntities. Otherwise the cell is left unset, and
                    // SavePrintInWordEntities reads it as false.
                    if (DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PrintInWordButtonEntities.Contains(entity.LogicalName.ToLower()))
                    {
                        dataGridViewEntities.Rows[row].Cells[colPrintInWordActive.Index].Value = true;
                    }

                    // The row Tag holds the EntityMetadata object for that entity.
                    dataGridViewEntities.Rows[row].Tag = entity;

                    // The entities a template filter can be set for (TemplateFilterForm), ticked
                    // where one is set.
                    row = lbSharepointEntityBasedConfigurationExt.Rows.Add(entity.DisplayName.UserLocalizedLabel.Label, AppContext.Instance.PropertyServer.GetKeys("AdditionalOpenTemplateFilter" + entity.LogicalName).Count > 0, entity.SchemaName);
                    // Rows.Add returns the index of the new row, so row is reused here to tag that
                    // row. The row's three values are the display label, a flag that is true when
                    // PropertyServer has at least one key for "AdditionalOpenTemplateFilter"
                    // followed by the logical name, and the schema name.
                    lbSharepointEntityBasedConfigurationExt.Rows[row].Tag = entity;
                }
            }

            // Sorting by display name in ascending order replaces the reversed order that came
            // from inserting each row at the top.
            if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
            {
                ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("MainForm for dw sort");
            }

            //sort entity list
            dataGridViewEntities.Sort(colDisplayNameEntities, ListSortDirection.Ascending);

            if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
            {
                ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("MainForm execute FolderBrowserDialogEx.SetRootFolder");
            }

            // Roots folderBrowserDialog at the CsIdl.Network folder through the
            // FolderBrowserDialogEx helper, before any settings are copied into controls.
            DocumentsCorePackServerConfig.Classes.FolderBrowserDialogEx.SetRootFolder(folderBrowserDialog, DocumentsCorePackServerConfig.Classes.FolderBrowserDialogEx.CsIdl.Network);

            if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
            {
                ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("MainForm execute FolderBrowserDialogEx.SetRootFolder .. ready");
            }

            // Languages are added to cbxLanguage before the stored language is selected further
            // down. A ComboBox only selects a SelectedItem that equals an item already in its
            // list, so this order is needed.
            foreach (string str in DocumentsCorePackServerConfig.Controller.SettingsController.Instance.GetLanguages())
            {
                if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
                {
                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("language found: " + str);
                }

                cbxLanguage.Items.Add(str);
            }

            //load settings
            tbxPrintInWordButtonName.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PrintInWordButtonName;
            DocumentsCorePackServerConfig.Controller.SettingsController.Instance.Frse.RemoveInvalidItems();
            disableMailMergeCheckBox.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.OverwriteCrmMailMerge;
            rdbSaveTemplatesLocally.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SaveTemplatesLocally;
            cbxLanguage.SelectedItem = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.Language;
            chbDebug.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.Debug;
            // This selects a data source only if cmbDataSource already holds an item equal to
            // DataSourceType, and its items are not added in this method.
            cmbDataSource.SelectedItem = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.DataSourceType;
            tbxNamesToCut.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.NamesToCut;
            tbxReplace.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.ReplaceSpecialChars;

            //GUI Settings
            rdbNavFlyOut.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseFlyoutButtons;
            rdbSupportButtons.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseSplitButtons;

            //filter
            additionalEntitiesTextBox.Text = string.Empty;
            // Joins the stored names with commas. The loop adds a comma after each name, and
            // Trim(',') then strips the trailing one. For "account" and "contact" the text becomes
            // "account,contact," and then "account,contact". An empty list leaves the box empty.
            foreach (string str in DocumentsCorePackServerConfig.Controller.SettingsController.Instance.AdditionalEntities)
            {
                additionalEntitiesTextBox.Text += str + ",";
            }
            additionalEntitiesTextBox.Text = additionalEntitiesTextBox.Text.Trim(',');

            entitiesDontShowTextBox.Text = string.Empty;
            // Uses the same comma join for EntitiesDontShow, so the box shows the names separated
            // by commas, with no comma at either end.
            foreach (string str in DocumentsCorePackServerConfig.Controller.SettingsController.Instance.EntitiesDontShow)
            {
                entitiesDontShowTextBox.Text += str + ",";
            }
            entitiesDontShowTextBox.Text = entitiesDontShowTextBox.Text.Trim(',');

            //sps
            cbSpsUseFxForDocuments.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseFxForDocuments;
            localFolderTextBox.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.FileExplorerDocumentsDefaultFolder;
            cbSeperateByBusBus.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.FxSeparateByBusinessUnit;
            spsServerTextBox.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SPSServerName;
            useCertificateCheckBox.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsHttps;
            cbUseSps.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseSpsForDocuments;
            cbUseSps.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseSpsForDocuments;

            // Exactly one radio button is checked for each of the three known SpsSaveMethod
            // values. Any other value clears all three, so no save method is shown as selected.
            if (DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsSaveMethod == Classes.Enums.SpsSaveMethod.CrmIntegrated)
            {
                rdSpsSaveCrmIntegrated.Checked = true;
                rdSpsSaveFolders.Checked = false;
                rdSpsSaveSites.Checked = false;
            }
            else if (DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsSaveMethod == Classes.Enums.SpsSaveMethod.Folders)
            {
                rdSpsSaveFolders.Checked = true;
                rdSpsSaveSites.Checked = false;
                rdSpsSaveCrmIntegrated.Checked = false;
            }
            else if (DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsSaveMethod == Classes.Enums.SpsSaveMethod.Sites)
            {
                rdSpsSaveSites.Checked = true;
                rdSpsSaveFolders.Checked = false;
                rdSpsSaveCrmIntegrated.Checked = false;
            }
            else
            {
                rdSpsSaveCrmIntegrated.Checked = false;
                rdSpsSaveFolders.Checked = false;
                rdSpsSaveSites.Checked = false;
            }

            // Builds the shown path from site, list and folder, joined with "/", and leaves out an
            // empty site or folder. Site "s", list "l" and folder "f" give "s/l/f". An empty site
            // with folder "f" gives "l/f". An empty site and an empty folder give just "l". The
            // list is always used as it is, even when it is empty.
            if (string.IsNullOrEmpty(DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDocumentsDefaultSite))
            {
                //no site specified
                if (string.IsNullOrEmpty(DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDocumentsDefaultFolder))
                {
                    //no folder
                    defaultDocumentsFolderTextBox.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDocumentsDefaultList;
                }
                else
                {
                    //folder
                    defaultDocumentsFolderTextBox.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDocumentsDefaultList + "/" + DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDocumentsDefaultFolder;
                }
            }
            else
            {
                //site specified
                if (string.IsNullOrEmpty(DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDocumentsDefaultFolder))
                {
                    //no folder
                    defaultDocumentsFolderTextBox.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDocumentsDefaultSite + "/" + DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDocumentsDefaultList;
                }
                else
                {
                    //folder
                    defaultDocumentsFolderTextBox.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDocumentsDefaultSite + "/" + DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDocumentsDefaultList + "/" + DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDocumentsDefaultFolder;
                }
            }

            chbCreateNewFolder.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsNewFolderForEachRowDefault;
            cbUseCustomSpsAspxSite.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseCustomSpsAspxSite;
            // The custom aspx box is filled only while the option is on. Otherwise its text is
            // left unchanged.
            if (DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseCustomSpsAspxSite)
            {
                tbxCustomSpsAspx.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsCustomAspxFile;
            }
            rootSiteTextBox.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsSitesRootSite;

            // In Sites mode, RefreshSharePointTemplates is called first, and then listComboBox is
            // searched for the stored root template name.
            if (DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsSaveMethod == Classes.Enums.SpsSaveMethod.Sites)
            {
                this.RefreshSharePointTemplates(this, new EventArgs());
                int foundTemplateIndex = -1;
                // A linear search that stops at the first item whose template name matches. Every
                // item must be a SharePointSiteItem, because a failed as cast gives null and
                // reading Template on it then throws.
                for (int i = 0; i < listComboBox.Items.Count; i++)
                {
                    if (((listComboBox.Items[i] as SharePointSiteItem).Template.Name == DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsSitesRootTemplate))
                    {
                        foundTemplateIndex = i;
                        break;
                    }
                }
                // The index stays -1 when nothing matched, and setting -1 clears the combo box
                // selection.
                listComboBox.SelectedIndex = foundTemplateIndex;
            }

            spsSitesTextBox.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsSitesDocumentLibraryName;
            chbxSpsSitesUniquePermissions.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseUniquePermissions;

            //macro
            selectAllEntitiesCheckBox.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseDocumentSummary;
            selectAllFoldersCheckBox.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseLineItemCount;
            //attribut
            chbUsePlugin.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UsePlugin;
            if (string.IsNullOrEmpty(DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsUser) || string.IsNullOrEmpty(DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsPassword) || string.IsNullOrEmpty(DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDomain))
            {
                spsUserLink.Text = "No user specified";
            }
            else
            {
                spsUserLink.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsDomain + "\\" + DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SpsUser;
            }
            // The plugin account text is set only when UsePlugin is on, and domain and user are
            // not checked here. If both are empty, the text is a lone backslash.
            if (DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UsePlugin)
            {
                pluginUserLink.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PluginDomain + "\\" + DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PluginUser;
            }

            //UI
            chbSetDirectorySecurity.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseDirectorySecurity;
            if (DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseDirectorySecurity)
            {
                directorySecurityButton.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.DirectorySecurityDomain + "\\" + DocumentsCorePackServerConfig.Controller.SettingsController.Instance.DirectorySecurityUser;
            }

            //Navigation Name
            tbxFxNavBar.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.FileExplorerDocumentsNavBarName;
            tbxSpsNavBar.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.SharePointDocumentsNavBarName;
            chbShowOpenDocumentsButton.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.ShowOpenDocumentButton;
            chbCrm4.Checked = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.UseCrm4CompabilityAttributesAndEntities;

            tbxOpenDocumentsButtonName.Text = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.OpenDocumentButtonName;

            // The tab strip, the save and cancel buttons and the control box are enabled only
            // after every control holds its stored value.
            tabStrip.Enabled = true;
            saveButton.Enabled = true;
            cancelButton.Enabled = true;
            this.ControlBox = true;

            progressBar.Visible = false;
            savingLabel.Visible = false;
            // passedInit goes back to false before WireChangeHandlers, so the handlers are
            // attached only after loading has set all values. UpdateSettingsControlStates then
            // runs once with the loaded values.
            passedInit = false;

            WireChangeHandlers(this);
            UpdateSettingsControlStates(this, new EventArgs());
        }

        /// <summary>
        /// Copies the print-in-word check boxes back into PrintInWordButtonEntities. A ticked row
        /// adds its logical name and an unticked row removes it, so entries for entities that have
        /// no row in the grid are left alone. FormattedValue is read rather than Value because a
        /// check box cell that LoadForm never set has a null Value, while its formatted value is
        /// false.
        /// </summary>
        private void SavePrintInWordEntities()
        {
            foreach (DataGridViewRow row in this.dataGridViewEntities.Rows)
            {
                if ((bool)row.Cells[colPrintInWordActive.Index].FormattedValue)
                {
                    DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PrintInWordButtonEntities.Add(row.Cells[colLogicalNameEntities.Index].Value.ToString());
                }
                else
                {
                    DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PrintInWordButtonEntities.Remove(row.Cells[colLogicalNameEntities.Index].Value.ToString());
                }
            }
        }



        #region readCrm

        /// <summary>
        /// Returns the Windows directory path. It falls back to C:\Windows when the call throws or
        /// when the result is empty or only whitespace.
        /// </summary>
        public String WindowsDirectory
        {
            get
            {
                String lpBuffer = @"C:\Windows";
                // The StringBuilder is created with the same capacity of 260 that is passed to
                // GetWindowsDirectoryA, so the call cannot be told the buffer is larger than it
                // is.
                int nSize = 260;
                try
                {
                    System.Text.StringBuilder buffer = new System.Text.StringBuilder(nSize);
                    GetWindowsDirectoryA(buffer, nSize);
                    lpBuffer = buffer.ToString();

                    if ((lpBuffer == null) || (lpBuffer.Trim() == String.Empty))
                    {
                        lpBuffer = @"C:\Windows";
                    }

                    if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
                    {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("winDir: " + lpBuffer);
                    }
                }
                catch
                {
                    return @"C:\Windows";
                }

                return lpBuffer;
            }
        }

        /// <summary>
        /// Requests the URL and returns the whole response body as text, retrying after any
        /// failure. _retryCounter counts attempts across the recursive calls. Each call adds one, a
        /// success resets it to 0, and a failure with the counter above 20 resets it and rethrows.
        /// Starting from 0, attempts 1 to 20 each wait and then recurse, and attempt 21 rethrows,
        /// so at most 21 requests are made.
        /// </summary>
        private string ExecuteWebRequest(string request)
        {
            if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
            {
                ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("ExecuteWebRequest start: " + request);
            }

            _retryCounter++;
            if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
            {
                ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("ExecuteWebRequest current try: " + _retryCounter);
            }

            String result = String.Empty;

            try
            {
                WebRequest wrGETURL;
                wrGETURL = WebRequest.Create(request);
                // This timeout applies to GetResponse on each attempt separately, so with retries
                // the total time spent can be many times longer.
                wrGETURL.Timeout = 300000; //5minutes

                // The plugin credentials are sent only when user, domain and password are all
                // non-empty. Otherwise the login credentials of the CRM connection are used.
                if (string.IsNullOrEmpty(DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PluginUser) || string.IsNullOrEmpty(DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PluginDomain) || string.IsNullOrEmpty(DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PluginPassword))
                {
                    wrGETURL.Credentials = AppContext.Instance.ManagedConnection.InitParameters.LoginCredentials;
                }
                else
                {
                    wrGETURL.Credentials = new NetworkCredential(DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PluginUser, DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PluginPassword, DocumentsCorePackServerConfig.Controller.SettingsController.Instance.PluginDomain);
                }

                WebResponse wrResponse = wrGETURL.GetResponse();
                if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
                {
                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("ExecuteWebRequest after webrequest");
                }

                // The response is disposed once its stream has been read to the end, and result
                // then holds the whole body.
                using (wrResponse)
                    result = new StreamReader(wrResponse.GetResponseStream()).ReadToEnd();

                // A body that contains this message, in any letter case, counts as a failure. The
                // throw goes to the catch below and takes the same retry path as a network error.
                if (result.ToLower().Contains("Could not connect to MS CRM Server".ToLower()))
                {
                    throw new Exception("WebApp returned error: " + result);
                }


                //ok .. reset counter
                _retryCounter = 0;

                return result;
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
                {
                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("ExecuteWebRequest failed: " + ex.Message);
                }

                // A counter above 20 means this was the 21st attempt in a row. The counter is
                // reset so the next call starts from zero, and throw; keeps the original stack
                // trace.
                if (_retryCounter > 20)
                {
                    _retryCounter = 0;
                    throw;
                }

                if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
                {
                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("ExecuteWebRequest wait 20 seconds and try again");
                }

                // i runs from 20 down to 0, so the loop sleeps 21 times for one second each and
                // blocks the calling thread for about 21 seconds.
                for (int i = 20; i >= 0; i--)
                {
                    System.Threading.Thread.Sleep(1000);
                }

                // The retry runs inside the catch block, so an exception from the final attempt is
                // not caught here again. It passes up through every waiting recursive call to the
                // first caller.
                result = ExecuteWebRequest(request);


            }

            //ok .. reset counter
            _retryCounter = 0;

            return result;
        }



        /// <summary>
        /// Shorthand that creates a text node through the four-argument overload.
        /// </summary>
        private XmlNode CreateXmlNode(XmlDocument xmlDocument, string attributeName, string attributeValue)
        {
            return CreateXmlNode(xmlDocument, attributeName, attributeValue, XmlNodeType.Text);
        }

        /// <summary>
        /// Creates a node of the given type with the given name and an empty namespace. A null
        /// value leaves the node's value unset rather than assigning null to it.
        /// </summary>
        private XmlNode CreateXmlNode(XmlDocument xmlDocument, string attributeName, string attributeValue, XmlNodeType type)
        {
            XmlNode node = xmlDocument.CreateNode(type, attributeName, "");
            if (attributeValue != null)
            {
                node.Value = attributeValue;
            }
            return node;
        }

        /// <summary>
        /// Appends one Entity element to node for each checked tree node, looking only at nodes
        /// directly in treeNodeCollection and not at their children. Each checked node's Tag must
        /// be an EntityTreeNodeTag whose entity has localized display and collection labels,
        /// because those are read without null checks. The stored DataFetch and CountFetch strings
        /// go into CDATA sections, so their markup is kept as text and is not parsed.
        /// </summary>
        private void AppendCheckedEntities(XmlDocument xmlDocument, XmlNode node, TreeNodeCollection treeNodeCollection)
        {
            EntityTreeNodeTag attribMetadata;

            XmlNode xmlNode;
            XmlNode xmlNode2;
            XmlNode xmlNode3;
            foreach (TreeNode treeNode in treeNodeCollection)
            {
                if (treeNode.Checked)
                {
                    attribMetadata = treeNode.Tag as EntityTreeNodeTag;

                    xmlNode = xmlDocument.CreateElement("Entity");
                    xmlNode.Attributes.Append(xmlDocument.CreateAttribute("Name")).InnerText = attribMetadata.Entity.LogicalName;
                    xmlNode.Attributes.Append(xmlDocument.CreateAttribute("DisplayName")).InnerText = attribMetadata.Entity.DisplayName.UserLocalizedLabel.Label;
                    xmlNode.Attributes.Append(xmlDocument.CreateAttribute("DisplayCollectionName")).InnerText = attribMetadata.Entity.DisplayCollectionName.UserLocalizedLabel.Label;
                    xmlNode.Attributes.Append(xmlDocument.CreateAttribute("ObjectTypeCode")).InnerText = attribMetadata.Entity.ObjectTypeCode.ToString();
                    xmlNode.Attributes.Append(xmlDocument.CreateAttribute("PrimaryField")).InnerText = attribMetadata.Entity.PrimaryNameAttribute;
                    xmlNode.Attributes.Append(xmlDocument.CreateAttribute("PrimaryKey")).InnerText = attribMetadata.Entity.PrimaryIdAttribute;

                    xmlNode2 = xmlDocument.CreateElement("DataFetch");
                    xmlNode2.AppendChild(xmlDocument.CreateCDataSection(attribMetadata.DataFetch));
                    xmlNode.AppendChild(xmlNode2);

                    xmlNode3 = xmlDocument.CreateElement("CountFetch");
                    xmlNode3.AppendChild(xmlDocument.CreateCDataSection(attribMetadata.CountFetch));
                    xmlNode.AppendChild(xmlNode3);

                    node.AppendChild(xmlNode);
                }
            }
        }

        /// <summary>
        /// Same as the three-argument overload with limitToPossileRelations set to false, so only
        /// checked relationship nodes are included.
        /// </summary>
        private XmlDocument BuildDocumentSummary(EntityMetadata entity, TreeNodeCollection relationships)
        {
            return BuildDocumentSummary(entity, relationships, false);
        }

        /// <summary>
        /// Builds a new XmlDocument whose DocumentSummary root describes entity and holds one
        /// Entity child for each included relationship node, each with a data query and a count
        /// query. When limitToPossileRelations is true, every node in relationships is included
        /// whatever its check box state.
        /// </summary>
        private XmlDocument BuildDocumentSummary(EntityMetadata entity, TreeNodeCollection relationships, bool limitToPossileRelations)
        {
            XmlDocument xmlDocument = new XmlDocument();

            XmlNode xmlNode = xmlDocument.CreateElement("DocumentSummary");
            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("Name")).InnerText = entity.LogicalName;
            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("DisplayName")).InnerText = entity.DisplayName.UserLocalizedLabel.Label;
            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("DisplayCollectionName")).InnerText = entity.DisplayCollectionName.UserLocalizedLabel.Label;
            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("ObjectTypeCode")).InnerText = entity.ObjectTypeCode.ToString();
            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("PrimaryField")).InnerText = entity.PrimaryNameAttribute;
            xmlNode.Attributes.Append(xmlDocument.CreateAttribute("PrimaryKey")).InnerText = entity.PrimaryIdAttribute;

            foreach (TreeNode treeNode in relationships)
            {
                if (treeNode.Checked || limitToPossileRelations)
                {
                    // The Tag must be a non-empty list of one-to-many relationships. Only the
                    // first element's ReferencingEntity names the related entity, while each
                    // element adds its own referencing attribute to the filter below.
                    List<OneToManyRelationshipMetadata> relationship = treeNode.Tag as List<OneToManyRelationshipMetadata>;

                    string countFetch = string.Empty;
                    string dataFetch = string.Empty;
                    string displayFieldName = string.Empty;

                    // The display column comes from DocumentSummaryDisplayAttribute for the
                    // related entity. A missing key, an empty value or "(default)" falls back to
                    // the primary name attribute, and in that case the data query lists the
                    // primary name attribute twice.
                    if (DocumentsCorePackServerConfig.Controller.SettingsController.Instance.DocumentSummaryDisplayAttribute.ContainsKey(relationship[0].ReferencingEntity))
                    {
                        displayFieldName = DocumentsCorePackServerConfig.Controller.SettingsController.Instance.DocumentSummaryDisplayAttribute[relationship[0].ReferencingEntity];
                    }
                    if (string.IsNullOrEmpty(displayFieldName) || (displayFieldName == "(default)"))
                    {
                        displayFieldName = AppContext.Instance.CrmMetadata[relationship[0].ReferencingEntity].PrimaryNameAttribute;
                    }

                    // The data query selects distinct rows of the related entity, with the display
                    // field, the primary key and the primary name. [GUID] stays as literal text in
                    // the conditions, and nothing in this method replaces it.
                    dataFetch = dataFetch + "<fetch mapping='logical' distinct='true'>" + Environment.NewLine;
                    dataFetch = dataFetch + "   <entity name='" + relationship[0].ReferencingEntity + "'>" + Environment.NewLine;
                    dataFetch = dataFetch + "      <attribute name='" + displayFieldName + "' />" + Environment.NewLine;
                    dataFetch = dataFetch + "      <attribute name='" + AppContext.Instance.CrmMetadata[relationship[0].ReferencingEntity].PrimaryIdAttribute + "' />" + Environment.NewLine;
                    dataFetch = dataFetch + "      <attribute name='" + AppContext.Instance.CrmMetadata[relationship[0].ReferencingEntity].PrimaryNameAttribute + "' />" + Environment.NewLine;
                    // For entities that IsExcludedActivity accepts, the query joins activityparty
                    // on activityid and matches on partyid, and that single condition takes the
                    // place of the per-relationship ones. Otherwise an or-filter gets one
                    // condition per relationship part. For example, parts with referencing
                    // attributes a and b give two conditions, and a row matches when either a or b
                    // equals [GUID].
                    if (this.IsExcludedActivity(AppContext.Instance.CrmMetadata[relationship[0].ReferencingEntity]))
                    {
                        dataFetch = dataFetch + "  <link-entity name='activityparty' from='activityid' to='activityid'>" + Environment.NewLine;
                        dataFetch = dataFetch + "      <filter type='and'>" + Environment.NewLine;
                        dataFetch = dataFetch + "          <condition attribute='partyid' operator='eq' value='[GUID]'/>" + Environment.NewLine;
                        dataFetch = dataFetch + "      </filter>" + Environment.NewLine;
                        dataFetch = dataFetch + "  </link-entity>" + Environment.NewLine;
                    }
                    else
                    {
                        dataFetch = dataFetch + "      <filter type='or'>" + Environment.NewLine;
                        foreach (OneToManyRelationshipMetadata relationShipPart in relationship)
                        {
                            dataFetch = dataFetch + "         <condition attribute='" + relationShipPart.ReferencingAttribute + "' operator='eq' value='[GUID]' />" + Environment.NewLine;
                        }
                        dataFetch = dataFetch + "      </filter>" + Environment.NewLine;
                    }
                    dataFetch = dataFetch + "   </entity>" + Environment.NewLine;
                    dataFetch = dataFetch + "</fetch>" + Environment.NewLine;

                    // The count query uses the same filter as the data query but returns a single
                    // aggregate: the count of primary keys, under the alias count.
                    countFetch = countFetch + "<fetch mapping='logical' aggregate='true'>" + Environment.NewLine;
                    countFetch = countFetch + "   <entity name='" + relationship[0].ReferencingEntity + "'>" + Environment.NewLine;
                    countFetch = countFetch + "      <attribute name='" + AppContext.Instance.CrmMetadata[relationship[0].ReferencingEntity].PrimaryIdAttribute + "' aggregate='count' alias='count' />" + Environment.NewLine;
                    if (this.IsExcludedActivity(AppContext.Instance.CrmMetadata[relationship[0].ReferencingEntity]))
                    {
                        countFetch = countFetch + "  <link-entity name='activityparty' from='activityid' to='activityid'>" + Environment.NewLine;
                        countFetch = countFetch + "      <filter type='and'>" + Environment.NewLine;
                        countFetch = countFetch + "          <condition attribute='partyid' operator='eq' value='[GUID]'/>" + Environment.NewLine;
                        countFetch = countFetch + "      </filter>" + Environment.NewLine;
                        countFetch = countFetch + "  </link-entity>" + Environment.NewLine;
                    }
                    else
                    {
                        countFetch = countFetch + "      <filter type='or'>" + Environment.NewLine;
                        foreach (OneToManyRelationshipMetadata relationShipPart in relationship)
                        {
                            countFetch = countFetch + "         <condition attribute='" + relationShipPart.ReferencingAttribute + "' operator='eq' value='[GUID]' />" + Environment.NewLine;
                        }
                        countFetch = countFetch + "      </filter>" + Environment.NewLine;
                    }
                    countFetch = countFetch + "   </entity>" + Environment.NewLine;
                    countFetch = countFetch + "</fetch>" + Environment.NewLine;

                    // The related entity's metadata is looked up in
                    // AppContext.Instance.CrmMetadata by logical name, and its localized display
                    // and collection labels must be present.
                    XmlNode newRelationship = xmlDocument.CreateElement("Entity");
                    newRelationship.Attributes.Append(xmlDocument.CreateAttribute("Name")).InnerText = relationship[0].ReferencingEntity;
                    newRelationship.Attributes.Append(xmlDocument.CreateAttribute("DisplayName")).InnerText = AppContext.Instance.CrmMetadata[relationship[0].ReferencingEntity].DisplayName.UserLocalizedLabel.Label;
                    newRelationship.Attributes.Append(xmlDocument.CreateAttribute("DisplayCollectionName")).InnerText = AppContext.Instance.CrmMetadata[relationship[0].ReferencingEntity].DisplayCollectionName.UserLocalizedLabel.Label;
                    newRelationship.Attributes.Append(xmlDocument.CreateAttribute("ObjectTypeCode")).InnerText = AppContext.Instance.CrmMetadata[relationship[0].ReferencingEntity].ObjectTypeCode.ToString();
                    newRelationship.Attributes.Append(xmlDocument.CreateAttribute("PrimaryField")).InnerText = AppContext.Instance.CrmMetadata[relationship[0].ReferencingEntity].PrimaryNameAttribute;
                    newRelationship.Attributes.Append(xmlDocument.CreateAttribute("PrimaryKey")).InnerText = AppContext.Instance.CrmMetadata[relationship[0].ReferencingEntity].PrimaryIdAttribute;

                    XmlNode xmlNode2 = xmlDocument.CreateElement("DataFetch");
                    xmlNode2.AppendChild(xmlDocument.CreateCDataSection(dataFetch));
                    newRelationship.AppendChild(xmlNode2);

                    XmlNode xmlNode3 = xmlDocument.CreateElement("CountFetch");
                    xmlNode3.AppendChild(xmlDocument.CreateCDataSection(countFetch));
                    newRelationship.AppendChild(xmlNode3);

                    xmlNode.AppendChild(newRelationship);
                }
            }

            // The root element is attached only after all of its children have been added. The
            // document gets no XML declaration.
            xmlDocument.AppendChild(xmlNode);

            return xmlDocument;
        }

        /// <summary>
        /// Invoke runs SaveAllSettings, as bound to SaveAllDelegate, on the thread that owns the
        /// form, and waits for it to finish. Invoke passes exceptions from that call back to this
        /// method. A failed save is therefore caught here, shown in a message box with its stack
        /// trace, and logged when DebugMode is on.
        /// </summary>
        private void SaveAllSettings(object sender, EventArgs e)
        {
            try
            {
                this.Invoke(new SaveAllDelegate(SaveAllSettings));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace, "Error saving settings!");
                if (ALVORIA.CrmDataProvider.ManagedConnection.DebugMode)
                {
                    ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("SettingsController.Save ERROR " + ex.Message + ex.StackTrace);
                }
            }
        }

        #endregion

    }
}
