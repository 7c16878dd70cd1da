/*
 * Event handlers of the settings form that keep its controls consistent with one another and with
 * SettingsController.Instance. UpdateSettingsControlStates is the central pass: on a settings
 * change it recomputes Enabled and Visible states, picks the SharePoint save method, probes the
 * upload web service and asks for plug-in or directory-security credentials, returning early when
 * a prompt is cancelled. The other handlers cover template import and export, Crimson-marked tree
 * nodes that cannot be checked, expanded or selected, ribbon label resets sharing
 * SaveLabelCustomizations through the oldNew and oldOpen snapshots, and the metadata cache button
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Security.Principal;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.Properties;
using ALVORIA.CrmDataProvider.MetaData;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using SpsSaveMethod = DocumentsCorePackServerConfig.Classes.Enums.SpsSaveMethod;
using ALVORIA.CrmDataProvider;
using ImpersonationHelper = ALVORIA.CrmDataProvider.Config.ImpersonateUser;
using Impersonation = ALVORIA.CrmDataProvider.Config.ImpersonateUser;
using LogonType = ALVORIA.CrmDataProvider.Config.ImpersonateUser.LogonType;
using LogonProvider = ALVORIA.CrmDataProvider.Config.ImpersonateUser.LogonProvider;
using DirectoryInitializer = ALVORIA.CrmDataProvider.Config.FXSecurity;

namespace DocumentsCorePackServerConfig.Forms
{
    public partial class MainForm : Form
    {
        private delegate void CloseFormAfterSettingsSavedDelegate();
        private delegate void RequirementsNotFulfilledDelegate(string message);
        private delegate void SaveAllDelegate();
        private delegate void SettingsNotLoadedDelegate(string message);
        private delegate void SettingsNotSavedDelegate(string message);
        private delegate void ShowTemplateImportFailedDialogDelegate(Dictionary<string, string> failedTemplates);
        private delegate void UpdateFormAfterSettingsReadDelegate();
        private delegate void UpdateProgressDelegate(string message, bool moveProgressBar);

        // Global members /////////////////////////////////////////////////////////////////////////

        private static string PrintInWordTypeName = "PTMPRINTINWORD";
        
        #region Events

        /// <summary>
        /// Recomputes the dependent controls from the current checkbox states, so the order of
        /// sections matters: storage options, save method and web service checks, tree clearing,
        /// plug-in user, security user, then visibility. Several branches return early after a
        /// cancelled prompt, which skips all later sections, including the final visibility
        /// changes.
        /// </summary>
        private void UpdateSettingsControlStates(object sender, EventArgs e)
        {

            // For whatever reason WinForms send a changed event even if the form is not displayed!
            // To detect this we use this subvariable
            if (bIgnoreChanged)
                return;

            // tbDummy follows only the CRM-integrated option, while bDummy further down follows
            // only SharePoint storage.
            tbDummy.Enabled = cbEnableCRMIntegratedSharepoint.Checked;
            // && binds tighter than ||, so this reads: CRM-integrated OR (SharePoint storage AND
            // (full integration OR common, each enabled and checked)).
            bcbAutoTemplate.Enabled = cbEnableCRMIntegratedSharepoint.Checked || cbEnableSharePointStorage.Checked && (bFullSPIntergration.Enabled && bFullSPIntergration.Checked || beSPSForCommon.Enabled && beSPSForCommon.Checked);

            // Shown when either storage option is on, but the final lines of this method collapse
            // this element again whenever they are reached.
            rtlbFxSaveOnDesktopInUserDesktop.Visibility = cbEnableSharePointStorage.Checked || cbEnableCRMIntegratedSharepoint.Checked ? ElementVisibility.Visible : ElementVisibility.Collapsed;
            rtlbFxDontSaveInSameDesktop.Visibility = cbEnableSharePointStorage.Checked || cbEnableCRMIntegratedSharepoint.Checked  ? ElementVisibility.Visible : ElementVisibility.Collapsed;

            bFieldOrFxUserMapping.Enabled = !cbFieldBasedSharePoint.Checked;
            bFxBu.Enabled = cbFieldBasedSharePoint.Checked;
            // Each storage checkbox disables the other while it is checked, so from the UI at most
            // one of the two can be switched on.
            cbEnableCRMIntegratedSharepoint.Enabled = !cbEnableSharePointStorage.Checked;
            cbEnableSharePointStorage.Enabled = !cbEnableCRMIntegratedSharepoint.Checked;
            
            UpdateMetadataCacheButtonText();

            bDummy.Enabled = cbEnableSharePointStorage.Checked;


            //////////////

            beSPSForCommon.Enabled = !(AppContext.Instance.ManagedConnection.InitParameters.CrmConnectionType == ConnectionTypeKind.CrmConnectionType.OnlineFederated);
            // Like beSPSForCommon on the previous line, full integration is disabled for
            // OnlineFederated connections; the tests below require Enabled as well as Checked, so
            // a still-checked box then counts as off.
            bFullSPIntergration.Enabled = !(AppContext.Instance.ManagedConnection.InitParameters.CrmConnectionType == ConnectionTypeKind.CrmConnectionType.OnlineFederated);

            // bFinalSpsSave also opens for the CRM-integrated option, but bSpsSaveGroup opens only
            // for the two web-service modes.
            bFinalSpsSave.Enabled = (beSPSForCommon.Enabled && beSPSForCommon.Checked) || (bFullSPIntergration.Enabled && bFullSPIntergration.Checked) || cbEnableCRMIntegratedSharepoint.Checked;
            bSpsSaveGroup.Enabled = (beSPSForCommon.Enabled && beSPSForCommon.Checked) || (bFullSPIntergration.Enabled && bFullSPIntergration.Checked);

            btnFieldValues.Enabled = useCertificateCheckBox.Checked;

            // What was changed?
            var ca = sender as AdvancedCheckBox;
            // Only a change from an AdvancedCheckBox whose SettingName is UseSpsForDocuments or
            // UseFxForDocuments syncs cbInsideTabControl to whether either storage option is on;
            // other senders leave it alone.
            if (ca != null)
                if (sender is AdvancedCheckBox)
                {
                    var settingName = ca.SettingName;
                    if (settingName == "UseSpsForDocuments" || settingName == "UseFxForDocuments")
                        cbInsideTabControl.Checked = cbEnableSharePointStorage.Checked | cbEnableCRMIntegratedSharepoint.Checked;
                }

            // Field Based SharePoint
            if (cbEnableSharePointStorage.Checked)
            {
                // FullInegration
                // Validate and sets depending controls
                if (bFullSPIntergration.Checked && bFullSPIntergration.Enabled)
                {
                    // Set SpsSaveMethod
                    SettingsController.Instance.SpsSaveMethod = SpsSaveMethod.Sites;                    
                }
                else if (beSPSForCommon.Checked && beSPSForCommon.Enabled)
                {
                    // Set SpsSaveMethod
                    SettingsController.Instance.SpsSaveMethod = SpsSaveMethod.Folders;                                        
                }
                else if (rbDirectIntegration.Checked && rbDirectIntegration.Enabled)
                {
                    // Reached only when neither full integration nor common is both checked and
                    // enabled, so the precedence is Sites, then Folders, then CrmIntegrated; if
                    // none applies, the earlier SpsSaveMethod is kept.
                    SettingsController.Instance.SpsSaveMethod = SpsSaveMethod.CrmIntegrated;
                }

                // Common or full Sharepoint webservice being configured
                if (beSPSForCommon.Enabled && beSPSForCommon.Checked || bFullSPIntergration.Enabled && bFullSPIntergration.Checked)
                {
                    // Enable Common settings
                    useCertificateCheckBox.Enabled = true;
                    // Server name, library name and the check button are usable only in the two
                    // web-service modes; the branches below disable them again.
                    spsServerTextBox.Enabled = true;
                    tbCommonDoclibName.Enabled = true;
                    lSpsDocLibName.Enabled = true;
                    beCheckSps.Enabled = true;

                    // While a server name is present, the availability and version probes run on
                    // every call of this handler, so any setting change repeats them and can raise
                    // the error dialogs again.
                    if (!String.IsNullOrEmpty(spsServerTextBox.Text))
                    {

                        // Check if WebService is available
                        if (IsUploadFileSvcAvailable())
                        {

                            // Check if WebService is latest version
                            if (IsUploadFileSvcLatestVersion())
                            {

                                // Full Sps Integration
                                if (bFullSPIntergration.Checked && bFullSPIntergration.Enabled)
                                {
                                    // Set SPS Save Method
                                    SettingsController.Instance.SpsSaveMethod = SpsSaveMethod.Sites;

                                    // Sites mode offers the explorer session and hides versioning;
                                    // Folders mode below does the reverse.
                                    bEnableExplorerSession.Visible = true;
                                    bEnableExplorerSession.Enabled = true;

                                    bVersioning.Visible = false;
                                    bVersioning.Enabled = false;


                                }
                                // SPS only for common
                                else if (beSPSForCommon.Checked && beSPSForCommon.Enabled)
                                {
                                    // Set SPS Save Method
                                    SettingsController.Instance.SpsSaveMethod = SpsSaveMethod.Folders;

                                    bEnableExplorerSession.Visible = false;
                                    bEnableExplorerSession.Enabled = false;

                                    bVersioning.Visible = true;
                                    bVersioning.Enabled = true;
                                }

                            }
                            // Wrong Webservice version
                            // Ask to open knowledgebase article
                            else
                            {
                                // The message names SettingsController.Instance.SPSServerName, not
                                // the text box contents. Afterwards versioning is disabled and
                                // both web-service modes are unchecked, so saving to SharePoint
                                // stays off until the user checks a mode again.
                                var result = MessageBox.Show(this, "The \"UploadFile.asmx\" WebService on " + SettingsController.Instance.SPSServerName + " is a older version than needed! Saving merged documents on SharePoint is disabled till you update to the new WebService version!" + "\r\n\r\n" + "Would you like to open a link to a Knowledge Base Article how to install the WebService on SharePoint?", "ERROR", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                                
                                // Disable SharePoint integration
                                bVersioning.Enabled = false;
                                bFullSPIntergration.Checked = false;
                                beSPSForCommon.Checked = false;

                                // The article address comes from UrlResources under the key
                                // kbarticleurl and is opened with Process.Start only on Yes.
                                if (result == DialogResult.Yes)
                                    Process.Start(UrlResources.GetUrl("kbarticleurl"));
                            }
                        }
                        // WebService UploadFile.asmx not found on sharepoint!
                        else
                        {
                            // Ask to open knowledgebase article
                            var result = MessageBox.Show(this, "The \"UploadFile.asmx\" WebService on " + SettingsController.Instance.SPSServerName + " was not found! Saving merged documents on SharePoint is disabled!" + "\r\n\r\n" + "Would you like to open a link to a Knowledge Base Article how to install the WebService on SharePoint?", "ERROR", MessageBoxButtons.YesNo, MessageBoxIcon.Error);

                            // Unlike the version branch, the modes stay checked here; the server
                            // name is focused and selected so it can be corrected.
                            spsServerTextBox.Focus();
                            spsServerTextBox.SelectAll();

                            if (result == DialogResult.Yes)
                                Process.Start(UrlResources.GetUrl("kbarticleurl"));
                        }

                    }
                }
                else if (rbDirectIntegration.Enabled && rbDirectIntegration.Checked  && SettingsController.Instance.IsCrmIntegratedSharePointEnabled)
                {
                    // Direct integration applies only when SettingsController reports
                    // CRM-integrated SharePoint as enabled; all web-service controls are then
                    // disabled.
                    useCertificateCheckBox.Enabled = false;
                    spsServerTextBox.Enabled = false;
                    tbCommonDoclibName.Enabled = false;
                    lSpsDocLibName.Enabled = false;
                    beCheckSps.Enabled = false;
                    bVersioning.Enabled = false;
                    bEnableExplorerSession.Enabled = false;

                    SettingsController.Instance.SpsSaveMethod = SpsSaveMethod.CrmIntegrated;
                }
                else if (rbDirectIntegration.Enabled)
                {
                    // When direct integration is enabled but not checked, nothing changes here,
                    // and the web-service controls keep their prior state.
                    if (rbDirectIntegration.Checked)
                    {
                        // Checked without CRM-integrated SharePoint enabled: the user is warned
                        // and the radio button cleared, while the SpsSaveMethod set by the earlier
                        // chain is not changed here.
                        MessageBox.Show(this, @"CRM Integrated SharePoint is not enabled", @"DocumentsCorePack Server Config", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        rbDirectIntegration.Checked = false;
                    }

                }
                else
                {
                    // With no mode selected the common controls are disabled, while
                    // bEnableExplorerSession keeps its current state.
                    useCertificateCheckBox.Enabled = false;
                    spsServerTextBox.Enabled = false;
                    tbCommonDoclibName.Enabled = false;
                    bVersioning.Enabled = false;
                    lSpsDocLibName.Enabled = false;
                    beCheckSps.Enabled = false;
                }
            }
            else
            {
                // Everything else is disabled
                bVersioning.Enabled = false;
                // With storage off, every SharePoint control is disabled and all three mode
                // selections are cleared, so re-enabling storage later starts with no mode chosen.
                bEnableExplorerSession.Enabled = false;
                useCertificateCheckBox.Enabled = false;
                spsServerTextBox.Enabled = false;
                tbCommonDoclibName.Enabled = false;
                bVersioning.Enabled = false;
                lSpsDocLibName.Enabled = false;
                beCheckSps.Enabled = false;

                rbDirectIntegration.Checked = false;

                // It is not possible that CRM integrated server is selected - so set it to undefined
                SettingsController.Instance.SpsSaveMethod = SpsSaveMethod.Undefined;

                // Common is obviously also not running in this case
                beSPSForCommon.Checked = false;

                // Full integration in the same manner
                bFullSPIntergration.Checked = false;
            }
            // rtlFinalSpSave tracks whichever of versioning or explorer session the branches above
            // left enabled.
            rtlFinalSpSave.Enabled = bVersioning.Enabled || bEnableExplorerSession.Enabled;

            if (!cbEnableSharePointStorage.Checked && !cbEnableCRMIntegratedSharepoint.Checked)
            {
                // With neither storage option on, the entity selection and the security-user
                // option are cleared; unless the plug-in section returns first, the cleared
                // bUseSecUserSPS then makes the else branch further down wipe the stored directory
                // security credentials.
                selectAllEntitiesCheckBox.Checked = false;
                bUseSecUserSPS.Checked = false;
            }

            // Folder selection
            entitiesTreeView.Enabled = selectAllFoldersCheckBox.Checked;
            tbSharepointEntityBasedConfigurationExt.Enabled = selectAllFoldersCheckBox.Checked;

            // Unchecking clears the marks of top-level nodes and their direct children only, so
            // deeper nodes keep theirs; Collapse(false) also collapses the child nodes.
            if (!selectAllFoldersCheckBox.Checked)
            {
                foreach (TreeNode node in entitiesTreeView.Nodes)
                {
                    node.Checked = false;
                    foreach (TreeNode childNode in node.Nodes)
                        childNode.Checked = false;
                    node.Collapse(false);
                }
            }

            folderSelectionPanel.Enabled = selectAllFoldersCheckBox.Checked;

            // Entity selection
            entityTree.Enabled = selectAllEntitiesCheckBox.Checked;
            entitySelectionPanel.Enabled = selectAllEntitiesCheckBox.Checked;

            // Same two-level clearing and collapsing as for the folder tree, here applied to
            // entityTree.
            if (!selectAllEntitiesCheckBox.Checked)
            {
                foreach (TreeNode node in entityTree.Nodes)
                {
                    node.Checked = false;
                    foreach (TreeNode childNode in node.Nodes)
                        childNode.Checked = false;
                    node.Collapse(false);
                }
            }

            // Plug-In
            if (cbEnablePlugin.Checked)
            {
                // An enabled plug-in needs a user. With none stored the user is asked, and Cancel
                // or a failed credentials dialog unchecks the plug-in and ends the whole pass;
                // with a user already stored no prompt appears.
                if (String.IsNullOrEmpty(SettingsController.Instance.PluginUser))
                    if (MessageBox.Show(this, @"You have to specify a CRM user under which context the Plug-In should run", @"Specify User", MessageBoxButtons.OKCancel,MessageBoxIcon.Information,MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
                    {
                        cbEnablePlugin.Checked = false;
                        return;
                    }
                    else
                    {
                        if (!ShowPluginCredentialsDialog()) // Stop if user value out of memory is not given
                        {
                            cbEnablePlugin.Checked = false;
                            return;
                        }
                    }
            }
            else
            {
                // Turning the plug-in off discards its stored user, password and domain and blanks
                // the link label.
                SettingsController.Instance.PluginUser = String.Empty;
                SettingsController.Instance.PluginPassword = String.Empty;
                SettingsController.Instance.PluginDomain = String.Empty;
                pluginUserLink.Text = "";
            }


            // Validate Access User
            if (bUseSecUserSPS.Checked)
            {
                // check if set
                var blankPressed = false;
                // A click on the button named btnDirSecUser forces the prompt even when a user is
                // already stored, so that the credentials can be replaced.
                if (sender is Button && (sender) as Button != null && (sender as Button).Name == "btnDirSecUser")
                    blankPressed = true;
                // Otherwise an already stored user is neither prompted for nor validated again on
                // this pass.
                if (String.IsNullOrEmpty(SettingsController.Instance.DirectorySecurityUser) || blankPressed)
                {
                    if (MessageBox.Show(this, @"You have to specify a administrive user with full control for the fileshare", @"Specify User", MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
                    {
                        // If not called from SettingsRead / SettingsSaved
                        if (sender == null && e == null)
                            return;
                        // For calls with both sender and e null, the return above keeps
                        // bUseSecUserSPS checked; for other calls, Cancel unchecks it.
                        bUseSecUserSPS.Checked = false;
                        return;
                    }
                    else
                    {
                        // A false result from the dialog unchecks the option and ends the pass.
                        if (!ShowDirectorySecurityDialog()) // Stop if user value out of memory is not given
                        {
                            bUseSecUserSPS.Checked = false;
                            return;
                        }
                        
                        // Validate user
                        if (cbEnableCRMIntegratedSharepoint.Checked)
                        {
                            // Impersonate the security user to read the NTFS security rights
                            WindowsImpersonationContext context = ImpersonationHelper.Impersonate(SettingsController.Instance.DirectorySecurityDomain, SettingsController.Instance.DirectorySecurityUser, SettingsController.Instance.DirectorySecurityPassword, LogonType.LOGON32_LOGON_INTERACTIVE, LogonProvider.LOGON32_PROVIDER_DEFAULT);

                            // A null context means the logon failed: the stored credentials and
                            // button text are cleared and the option is unchecked before any NTFS
                            // check runs.
                            if (context == null)
                            {
                                MessageBox.Show(this, @"The credentials you provided are not valid", @"Login Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                SettingsController.Instance.DirectorySecurityUser = String.Empty;
                                SettingsController.Instance.DirectorySecurityPassword = String.Empty;
                                SettingsController.Instance.DirectorySecurityDomain = String.Empty;
                                directorySecurityButton.Text = "";
                                bUseSecUserSPS.Checked = false;
                                return;
                            }

                            // Checks full control for the account built as domain, a backslash,
                            // then user, on the folder in localFolderTextBox. A failure only
                            // warns; the option stays checked and nothing here blocks saving.
                            bool hasNtfsFullControl = DirectoryInitializer.CheckUsersNTFSFullControl(SettingsController.Instance.DirectorySecurityDomain + "\\" + SettingsController.Instance.DirectorySecurityUser, localFolderTextBox.Text);

                            if (!hasNtfsFullControl)
                                MessageBox.Show(
                                    this, "The user " + SettingsController.Instance.DirectorySecurityDomain + "\\" +
                                          SettingsController.Instance.DirectorySecurityUser +
                                          " seems to miss NTFS full control rights on the directory " +
                                          localFolderTextBox.Text + "." + Environment.NewLine +
                                          "Please ensure, that the user has NTFS full control before saving the configuration. " +
                                          Environment.NewLine +
                                          "Please explicitly add permissions for the specified user to the folder " +
                                          localFolderTextBox.Text + "." + Environment.NewLine +
                                          "IMPORTANT! Also make sure, that the security for the fileshare itself is configured correctly (everyone should have full control)!",
                                    "DocumentsCorePack Server Config", MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);

                            // Field-based mode checks each business-unit folder, otherwise each
                            // entity folder. A value equal to "(default)" in any casing is
                            // skipped, and every other failing folder gets its own warning.
                            if (cbFieldBasedSharePoint.Checked)
                                // Special check for business units!
                                foreach (var folde in SettingsController.Instance.FxBusinessUnitSpecificFolders)
                                {
                                    var folder = folde.Value;
                                    if (folder.ToLower() == "(default)") continue;
                                    
                                    hasNtfsFullControl = DirectoryInitializer.CheckUsersNTFSFullControl(SettingsController.Instance.DirectorySecurityDomain + "\\" + SettingsController.Instance.DirectorySecurityUser, folder);

                                    if (!hasNtfsFullControl)
                                        MessageBox.Show(
                                            this, "The user " +
                                                  SettingsController.Instance.DirectorySecurityDomain + "\\" +
                                                  SettingsController.Instance.DirectorySecurityUser +
                                                  " seems to miss NTFS full control rights on the directory " +
                                                  folder + "." + Environment.NewLine +
                                                  "Please ensure, that the user has NTFS full control before saving the configuration. " +
                                                  Environment.NewLine +
                                                  "Please explicitly add permissions for the specified user to the folder " +
                                                  folder + "." + Environment.NewLine +
                                                  "IMPORTANT! Also make sure, that the security for the fileshare itself is configured correctly (everyone should have full control)!",
                                            "DocumentsCorePack Server Config", MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                                }
                            else
                                foreach (var fold in SettingsController.Instance.FxEntitySpecificFolders)
                                {
                                    var folder = fold.Value;

                                    if (folder.ToLower() == "(default)") continue;

                                    hasNtfsFullControl = DirectoryInitializer.CheckUsersNTFSFullControl(SettingsController.Instance.DirectorySecurityDomain + "\\" + SettingsController.Instance.DirectorySecurityUser, folder);

                                    if (!hasNtfsFullControl)
                                        MessageBox.Show(
                                            this, "The user " +
                                                  SettingsController.Instance.DirectorySecurityDomain + "\\" +
                                                  SettingsController.Instance.DirectorySecurityUser +
                                                  " seems to miss NTFS full control rights on the directory " +
                                                  folder + "." + Environment.NewLine +
                                                  "Please ensure, that the user has NTFS full control before saving the configuration. " +
                                                  Environment.NewLine +
                                                  "Please explicitly add permissions for the specified user to the folder "+
                                                  folder + "." + Environment.NewLine +
                                                  "IMPORTANT! Also make sure, that the security for the fileshare itself is configured correctly (everyone should have full control)!",
                                            "DocumentsCorePack Server Config", MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                                }

                            // Ends the impersonation started above; the main folder check and the
                            // per-folder checks ran under the security user's identity.
                            context.Undo(); //Stop Impersonation
                            Impersonation.RevertToSelf();
                        }
                        // If only SharePoint is selected, then only SharePoint security is to be configured
                        else if (cbEnableSharePointStorage.Checked)
                        {
                            // Disable Unique Permissions if set
                            if (bFullSPIntergration.Checked)
                                cbUniquePermisssions.Enabled = false;
                            // With SharePoint storage only, unique permissions are unchecked in
                            // every case and also disabled when full integration is checked; the
                            // value reaches SettingsController.UseUniquePermissions a few
                            // statements later.
                            cbUniquePermisssions.Checked = false;
                        }
                    }
                }
                
            }
            else
            {
                // With the option off, the stored directory security credentials and the button
                // text are discarded.
                SettingsController.Instance.DirectorySecurityUser = String.Empty;
                SettingsController.Instance.DirectorySecurityPassword = String.Empty;
                SettingsController.Instance.DirectorySecurityDomain = String.Empty;
                directorySecurityButton.Text = "";
            }

            // cbSecureFolder needs cbUseValidateAccessUser to be both checked and enabled.
            cbSecureFolder.Enabled = cbUseValidateAccessUser.Checked && cbUseValidateAccessUser.Enabled;
            // Copied on every pass that gets this far, so an early return above leaves the
            // previous value in SettingsController.
            SettingsController.Instance.UseUniquePermissions = cbUniquePermisssions.Checked;

            
            // Hide options that are not available for this connection
            if (AppContext.Instance.ManagedConnection.InitParameters.CrmConnectionType == ConnectionTypeKind.CrmConnectionType.OnlineFederated ||
                 !FeatureAvailability.IsSupported())
            {
                // For OnlineFederated connections, or when FeatureAvailability.IsSupported returns
                // false, the entity CSV element is collapsed.
                uiEntityCsv.Visibility = ElementVisibility.Collapsed;
                rtlbFxSaveOnDesktopInUserDesktop.Visibility = ElementVisibility.Collapsed;
            }
            // These two elements are collapsed on every pass that reaches this point, whatever the
            // sections above decided.
            rtlFxUserBusinessUnitMapping.Visibility = ElementVisibility.Collapsed;
            rtlbFxSaveOnDesktopInUserDesktop.Visibility = ElementVisibility.Collapsed;
        }
        

        /// <summary>
        /// Marks Alt+F4 as handled so the key event goes no further; other keys pass through.
        /// </summary>
        private void SuppressAltF4(object sender, KeyEventArgs e)
        {
            if (e.Alt)
                if (e.KeyCode == Keys.F4)
                    e.Handled = true;
        }

        /// <summary>
        /// Adds one step per call until the value reaches 70% of Maximum. Example: with Maximum 100
        /// the bound is 100 - 30 = 70, so 69 still becomes 70 and 70 stays.
        /// </summary>
        private void IncrementProgressBar(object sender, EventArgs e)
        {
            if (progressBar.Value < progressBar.Maximum - progressBar.Maximum * .30)
                progressBar.Value += 1;
        }

        /// <summary>
        /// The import command is the word folder followed by the chosen path in double quotes, e.g.
        /// folder "C:\Templates"; a cancelled dialog imports nothing.
        /// </summary>
        private void ImportTemplatesFromFolder(object sender, EventArgs e)
        {
            if (fbdTemplatesFolder.ShowDialog(this) == DialogResult.OK)
                SettingsController.Instance.ImportTemplates(@"folder """ + fbdTemplatesFolder.SelectedPath + @"""");
        }

        /// <summary>
        /// Each selected file is wrapped in double quotes and followed by a space, and Trim removes
        /// the last space. Example: C:\t\a.dotx and C:\t\b.dotx give files "C:\t\a.dotx"
        /// "C:\t\b.dotx".
        /// </summary>
        private void ImportTemplatesFromFiles(object sender, EventArgs e)
        {
            if (fbdTemplateFolder.ShowDialog(this) == DialogResult.OK)
            {
                var files = String.Empty;

                for (var i = 0; i < fbdTemplateFolder.FileNames.Length; i++)
                {
                    try
                    {
                        files = files + @"""" + fbdTemplateFolder.FileNames[i] + @""" ";
                    }
                    catch (Exception)
                    {
                    }
                }
                files = files.Trim();
                SettingsController.Instance.ImportTemplates("files " + files);
            }
        }

        /// <summary>
        /// A Crimson back color marks a node as blocked: this handler and the next two cancel
        /// checking, expanding and selecting such a node.
        /// </summary>
        private void CancelCrimsonNodeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.BackColor == Color.Crimson)
                e.Cancel = true;
        }

        
        private void CancelCrimsonNodeExpand(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.BackColor == Color.Crimson)
                e.Cancel = true;
        }

        private void CancelCrimsonNodeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.BackColor == Color.Crimson)
                e.Cancel = true;
        }

        private void HandleTreeNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
        }

        /// <summary>
        /// Opens a fixed web page with Process.Start, which passes the address to the default
        /// browser.
        /// </summary>
        private void OpenBelmeTixBlogPost(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("http://blogs.example/post.aspx?id=dbed5e8d-49cf-443e-a067-dbf3d29c935b");
        }

        /// <summary>
        /// The folder dialog lets the user create a new folder; cancelling exports nothing.
        /// </summary>
        private void ExportTemplatesToFolder(object sender, EventArgs e)
        {
            var fbd = new FolderBrowserDialog
            {
                Description = @"Select a empty folder where the templates should be exported",
                ShowNewFolderButton = true
            };

            if (fbd.ShowDialog(this) == DialogResult.OK)
                SettingsController.Instance.ExportTemplates(fbd.SelectedPath);
        }

        /// <summary>
        /// The dialog starts from the current advanced button list. The settings list is cleared
        /// and refilled from the dialog's list only on OK, so Cancel leaves it as it was.
        /// </summary>
        private void EditAdvancedButtons(object sender, EventArgs e)
        {

            var frm = new AdvancedButtonForm();

            frm.ButtonConfigs.Clear();
            frm.ButtonConfigs.AddRange(SettingsController.Instance.AdvancedButtonSettings);

            if (frm.ShowDialog() == DialogResult.OK)
            {
                SettingsController.Instance.AdvancedButtonSettings.Clear();
                SettingsController.Instance.AdvancedButtonSettings.AddRange(frm.ButtonConfigs);
            }
        }

        private void OpenBelmeTixBlogArticle(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("http://blogs.example/post.aspx?id=432d9835-0a77-44cc-96cb-71962974c36f");
        }

        private void ShowLabelCustomizationForm(object sender, EventArgs e)
        {
            // Shows the shared Frse dialog modally with this form as owner; the label reset
            // handlers below use the same Frse object.
            SettingsController.Instance.Frse.ShowDialog(this);
        }

        //SharePoint Options


        private void UncheckDependentOnParentOff(object sender, EventArgs e)
        {
            // cbUmLang2 depends on cbSpLanguage: unchecking the parent clears it, and checking it
            // sets the parent, so through these handlers it is not left checked on its own.
            if (!cbSpLanguage.Checked)
                cbUmLang2.Checked = false;
        }

        private void CheckParentWhenDependentChecked(object sender, EventArgs e)
        {
            if (cbUmLang2.Checked)
                cbSpLanguage.Checked = true;
        }


        /**
         *  Ribbon customization button reset
         */

        private void CaptureOriginalPrintLabel(object sender, EventArgs e)
        {
            // Snapshot of tbNew that ResetPrintLabels compares against to detect an edit.
            oldNew = tbNew.Text;
        }

        /// <summary>
        /// The confirmation appears only when the Frse load call returns true or Frse.HasChanged is
        /// true, and tbNew also differs from the snapshot. Because || short-circuits, HasChanged is
        /// read only if the load call returns false. Yes saves, No restores the snapshot and saves
        /// nothing, and every other path saves directly.
        /// </summary>
        private void ResetPrintLabels(object sender, EventArgs e)
        {
            if (
                SettingsController.Instance.Frse.LoadOriginalXmlReaderIntoTempReader() ||
                SettingsController.Instance.Frse.HasChanged)
            {
                if (oldNew != tbNew.Text) 
                {
                    if (MessageBox.Show(
                        "Are you sure you want to reset your labels?" + Environment.NewLine +
                        "This will replace all language customizations with the default value",
                        "Confirm label customization reset",
                        MessageBoxButtons.YesNo) ==
                    DialogResult.Yes)
                        SaveLabelCustomizations();
                    else
                        tbNew.Text = oldNew;
                }
                else
                    SaveLabelCustomizations();
            }
            else
                SaveLabelCustomizations();
        }

        /// <summary>
        /// Both textboxes are written on every save: the three print-in-word keys (form, grid,
        /// subgrid) take tbNew and the open-document key takes tbOpen. Then the
        /// ribbonCustomizations config value is deleted and the config refreshed before Frse saves
        /// its XML to memory and reloads it into the controller.
        /// </summary>
        private void SaveLabelCustomizations()
        {
            var labels = new Dictionary<string, string>();

            labels.Add("belmetix.dcp.form.printinword.*", tbNew.Text);
            labels.Add("belmetix.dcp.grid.printinword.*", tbNew.Text);
            labels.Add("belmetix.dcp.subgrid.printinword.*", tbNew.Text);
            labels.Add("belmetix.dcp.form.opendocument.*", tbOpen.Text);

            SettingsController.Instance.Frse.AddOrReplaceLabels(labels);
            AppContext.Instance.MscrmConfig.DeleteValue("ribbonCustomizations");
            AppContext.Instance.MscrmConfig.Refresh();
            SettingsController.Instance.Frse.SaveXmlToMemory();
            SettingsController.Instance.Frse.LoadXmlIntoController();
        }

        /// <summary>
        /// Mirror of ResetPrintLabels using tbOpen and the oldOpen snapshot; because
        /// SaveLabelCustomizations writes both textboxes, it also stores the current tbNew text.
        /// </summary>
        private void ResetOpenDocumentLabel(object sender, EventArgs e)
        {
            if (
                SettingsController.Instance.Frse.LoadOriginalXmlReaderIntoTempReader() ||
                SettingsController.Instance.Frse.HasChanged)
            {
                if (oldOpen != tbOpen.Text)
                {
                    if (MessageBox.Show(
                        "Are you sure you want to reset your labels?" + Environment.NewLine +
                        "This will replace all language customizations with the default value",
                        "Confirm label customization reset",
                        MessageBoxButtons.YesNo) ==
                    DialogResult.Yes)
                        SaveLabelCustomizations();
                    else
                        tbOpen.Text = oldOpen;
                }
                else
                    SaveLabelCustomizations();
            }
            else
                SaveLabelCustomizations();
        }

        private void CaptureOriginalOpenLabel(object sender, EventArgs e)
        {
            // Snapshot of tbOpen for ResetOpenDocumentLabel.
            oldOpen = tbOpen.Text;
        }

        private void ShowAdditionalSettingsForm(object sender, EventArgs e)
        {
            // The filter form receives the lbSharepointEntityBasedConfigurationExt control and is
            // shown modally without an owner.
            var frm = new TemplateFilterForm(lbSharepointEntityBasedConfigurationExt);
            frm.ShowDialog();
        }

        // Update ServerCache

        private void UpdateMetadataCacheButtonText()
        {
            // The text changes only for a MetaDataCollectionPreRU12 with a non-empty server
            // version; otherwise the label keeps its text. The stored temp value CrmMetaDataCache,
            // read with an empty default, is compared with that version: empty gives not created,
            // different gives Outdated, equal gives Up to date. Example: stored 5.0.1 against
            // current 5.0.2 shows Outdated.
            if (AppContext.Instance.MasterMetaDataCollection is MetaDataCollectionPreRU12)
            {
                var metaDataCollection = AppContext.Instance.MasterMetaDataCollection as MetaDataCollectionPreRU12;

                // Check if ServerVersion set
                if (!String.IsNullOrEmpty(((IMetaDataCacheInfo)metaDataCollection).GetCrmServerVersion()))
                {
                    var storedServerVersion = AppContext.Instance.MscrmConfig.GetTempValue("CrmMetaDataCache", "");

                    if (!String.IsNullOrEmpty(storedServerVersion))
                    {
                        if (storedServerVersion != ((IMetaDataCacheInfo)metaDataCollection).GetCrmServerVersion())
                            lbMetaDataCache.Text = @"Update CRM MetadataCache (Outdated)";
                        else
                            lbMetaDataCache.Text = @"Update CRM MetadataCache (Up to date)";
                    }
                    else
                        lbMetaDataCache.Text = @"Update CRM MetadataCache (not created)";
                }
            }
        }

        /// <summary>
        /// Writes the collection to the CRM cache, then recomputes the label so it reflects the
        /// state after the save.
        /// </summary>
        private void SaveMetadataCacheAndRefresh(object sender, EventArgs e)
        {
            AppContext.Instance.MasterMetaDataCollection.SaveToCrmCache();
            UpdateMetadataCacheButtonText();
        }

        #endregion

    }
}
