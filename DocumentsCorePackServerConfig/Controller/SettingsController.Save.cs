/*
 * Writes the configuration tool's settings in one pass. It checks the required values, then edits
 * the ribbon buttons, navigation links and plugin steps held in exportedSolution, and writes
 * values to AppContext.Instance.ORGANIZATIONSETTINGS. After that it creates record folders or
 * SharePoint sites, applies directory security, and imports the edited solution. The lower-case
 * fields are change-tracked settings: their HasChanged flags decide which steps run, and their
 * SaveValue and DeleteValue calls write or remove stored values. Many stored keys are a fixed
 * prefix followed by an entity logical name, for example "FxFolder" followed by "account". Callers
 * learn the result only through the SettingsSaved, SaveRequirementsNotFulfilled and
 * SettingsNotSaved events, never through a return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses;
using System.IO;
using ALVORIA.CrmDataProvider.Crm5.Solutions;
using System.Resources;
using System.Security.Principal;
using Microsoft.Xrm.Sdk.Metadata;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Forms;
using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.Forms;
using PasswordEncryptor = ALVORIA.Plugins.NoSandbox.Common.LicenseCryptography;
using ImpersonationHelper = ALVORIA.CrmDataProvider.Config.ImpersonateUser;
using LogonType = ALVORIA.CrmDataProvider.Config.ImpersonateUser.LogonType;
using LogonProvider = ALVORIA.CrmDataProvider.Config.ImpersonateUser.LogonProvider;
using DirectoryInitializer = ALVORIA.CrmDataProvider.Config.FXSecurity;
using RuleDefinitions = ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses.RuleDefinitions;

namespace DocumentsCorePackServerConfig.Controller
{
    public partial class SettingsController
    {
        /// <summary>
        /// Saves every setting in a fixed order: check the requirements, deploy the plugin, edit
        /// the ribbon and navigation items in the exported solution, write the organization
        /// settings, restart the application pool, create folders, apply security, and finally
        /// import the solution. Each early return leaves the change flags set, because
        /// SetAllUnchanged runs only at the very end.
        /// </summary>
        public void Save()
        {
            try
            {
                // Holds the lock for the whole save, so two saves can never change the same
                // exported solution or organization settings at once.
                lock (lockObject)
                {
                    try
                    {
                        // Exceptions from the steps below are caught by the inner handler and
                        // reported through SettingsNotSaved. The outer handler only shows exceptions
                        // that get past it, for example from the lock or from the error handler
                        // itself.
                        if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("SettingsController.Save start"); }

                        // When nothing has changed, the method still raises SettingsSaved, so a
                        // caller waiting for a result event always gets an answer. It returns
                        // before anything is written. SetAllUnchanged is not needed here, because
                        // every change flag is already clear.
                        if (!HasChanged)
                        {
                            if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("SettingsController.Save nothing changed"); }
                            if (SettingsSaved != null) {
                                SettingsSaved(this, new EventArgs());
                            }
                            return;
                        }

                        if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("SettingsController.Save check requirements"); }
                        // A validation failure stops the save only when GUI messages are enabled.
                        // With AppContext.DEBUG_NO_GUI_MESSAGES set, the save carries on with the
                        // missing settings.
                        UpdateProgressMethod("Check Requirements");

                        // bAllRequirementsFullfilled starts true, and every failed check sets it
                        // to false, so the result is the AND of all checks. The message starts
                        // with a header and a blank line, and each problem adds a line starting
                        // with " - ". For example, with FileExplorer storage on but no entity and
                        // no default folder, the dialog shows the header and then two problem
                        // lines, one for the entity list and one for the default folder.
                        bool bAllRequirementsFullfilled = true;
                        string sSettingsNotFullfilledMsg = "Required settings not configured!" + Environment.NewLine + Environment.NewLine;

                        // Every missing setting is appended to one message, so the user sees all
                        // problems at once instead of one per attempt.
                        if (UseFxForDocuments)
                        {
                            // Only the count is checked. One selected entity of any name meets the
                            // rule, and the names are not checked against the metadata at this
                            // point.
                            if (FileExplorerDocumentsEntities.Count == 0)
                            {
                                bAllRequirementsFullfilled = false;
                                sSettingsNotFullfilledMsg += " - No Entity selected for FileExplorer Documents" + Environment.NewLine;
                            }

                            if (String.IsNullOrEmpty(FileExplorerDocumentsDefaultFolder))
                            {
                                bAllRequirementsFullfilled = false;
                                sSettingsNotFullfilledMsg += " - FileExplorer Documents Default Folder" + Environment.NewLine;
                            }
                        }

                        // These checks run only while SharePoint storage is on. The save method
                        // decides what else is needed: Empty fails at once, CrmIntegrated needs
                        // nothing more, and Folders or Sites need a server name, an entity list
                        // and their own method-specific values.
                        if (UseSpsForDocuments)
                        {
                            // The server, list and site checks apply only to save methods other
                            // than CrmIntegrated. CrmIntegrated needs no SharePoint server name
                            // here.
                            if (SpsSaveMethod == Classes.Enums.SpsSaveMethod.Empty)
                            {
                                bAllRequirementsFullfilled = false;
                                sSettingsNotFullfilledMsg += " - No SPS Save Method specified";
                            }
                            else if (SpsSaveMethod != Classes.Enums.SpsSaveMethod.CrmIntegrated)
                            {
                                if (String.IsNullOrEmpty(SPSServerName))
                                {
                                    bAllRequirementsFullfilled = false;
                                    sSettingsNotFullfilledMsg += " - SharePoint Server" + Environment.NewLine;
                                }
                                if (UseSpsForDocuments)
                                {
                                    // Folders needs the default list name. Sites needs the root
                                    // site, root template and document library name instead. Any
                                    // other save method gets only the server and entity checks in
                                    // this block.
                                    if (SpsSaveMethod == Classes.Enums.SpsSaveMethod.Folders && String.IsNullOrEmpty(SpsDocumentsDefaultList))
                                    {
                                        bAllRequirementsFullfilled = false;
                                        sSettingsNotFullfilledMsg += " - SharePoint Documents Default Folder" + Environment.NewLine;
                                    }
                                    if (SpsSaveMethod == Classes.Enums.SpsSaveMethod.Sites)
                                    {
                                        if (String.IsNullOrEmpty(SpsSitesRootSite))
                                        {
                                            bAllRequirementsFullfilled = false;
                                            sSettingsNotFullfilledMsg += " - SharePoint Root Site" + Environment.NewLine;
                                        }
                                        if (String.IsNullOrEmpty(SpsSitesRootTemplate))
                                        {
                                            bAllRequirementsFullfilled = false;
                                            sSettingsNotFullfilledMsg += " - SharePoint Root Template" + Environment.NewLine;
                                        }
                                        if (String.IsNullOrEmpty(SpsSitesDocumentLibraryName))
                                        {
                                            bAllRequirementsFullfilled = false;
                                            sSettingsNotFullfilledMsg += " - SharePoint Root Document Library Name" + Environment.NewLine;
                                        }
                                    }
                                    // This check sits inside the branch for methods other than
                                    // CrmIntegrated. With CrmIntegrated, an empty SharePoint
                                    // entity list therefore still passes.
                                    if (SharePointDocumentsEntities.Count == 0)
                                    {
                                        bAllRequirementsFullfilled = false;
                                        sSettingsNotFullfilledMsg += " - No Entity selected for SharePoint Documents" + Environment.NewLine;
                                    }
                                }
                            }
                        }

                        // On failure, the whole message goes to SaveRequirementsNotFulfilled as
                        // ListErrorEventArgs, and the method returns before writing anything. No
                        // setting, solution or folder changes, and every change flag is kept. If
                        // the event has no subscriber, the save still stops, but no message is
                        // shown.
                        if (!bAllRequirementsFullfilled)
                        {
                            if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("SettingsController.Save requirements not fullfilled"); }
                            if (!AppContext.DEBUG_NO_GUI_MESSAGES)
                            {
                                if (SaveRequirementsNotFulfilled != null) {
                                    SaveRequirementsNotFulfilled(this, new ListErrorEventArgs(sSettingsNotFullfilledMsg)); 
                                }
                                return;
                            }
                        }

                        // Built before the lists below are cleared, so an entity that was
                        // deselected in this save is still in the list.
                        List<string> entitiesWhichMustBeExported = new List<string>();
                        // The four lists are appended as they are, without removing duplicates. An
                        // entity chosen both for printing and for SharePoint therefore appears
                        // twice. DocumentSummarySettings adds its keys, which are entity logical
                        // names: the entity loop looks them up with ContainsKey on the logical
                        // name.
                        entitiesWhichMustBeExported.AddRange(PrintInWordButtonEntities);
                        entitiesWhichMustBeExported.AddRange(FileExplorerDocumentsEntities);
                        entitiesWhichMustBeExported.AddRange(SharePointDocumentsEntities);
                        entitiesWhichMustBeExported.AddRange(DocumentSummarySettings.Keys);
                        //always export fax and letter
                        entitiesWhichMustBeExported.Add("fax");
                        // Fax and letter are always added because the open document button below
                        // is placed on those two entities.
                        entitiesWhichMustBeExported.Add("letter");

                        //delete lists if not needed anymore                            
                        if (useFxForDocuments.HasChanged && !UseFxForDocuments)
                        {
                            // Cleared only when the feature was switched off in this save. A
                            // feature that was already off keeps its list untouched.
                            FileExplorerDocumentsEntities.Clear();
                        }

                        // Same rule as the FileExplorer list: the list is cleared only when
                        // SharePoint storage was switched off in this save. Because the clear
                        // happens before the entity loop, the loop finds no SharePoint entities
                        // and deletes their navigation links, as long as
                        // SharePointDocumentsEntities reports a change.
                        if (useSpsForDocuments.HasChanged && !UseSpsForDocuments)
                        {
                            SharePointDocumentsEntities.Clear();
                        }

                        // Because the summary settings are cleared before the loop, no entity
                        // finds its key there. When DocumentSummarySettings reports a change,
                        // every entity's "DocumentSummary" key is deleted, and managed entities
                        // also lose their summary navigation link.
                        if (useDocumentSummary.HasChanged && !UseDocumentSummary)
                        {
                            DocumentSummarySettings.Clear();
                        }

                        // These three progress labels are reported one after another with no work
                        // between them. exportedSolution is never loaded or exported in this
                        // method, so it must already hold the solution when Save is called. Every
                        // later ribbon, navigation and plugin step edits that object in memory
                        // until the final import.
                        UpdateProgressMethod("Retrieve Solution");

                        UpdateProgressMethod("Export Solution");

                        UpdateProgressMethod("Save Settings");

                        //PLUGIN DEPLOYMENT
                        if (UsePlugin)
                        {
                            // The plugin package is imported before the main solution. On failure,
                            // the import dialog is shown and the exception ends the save through
                            // the inner handler, before any setting is written.
                            MsCrmExportedSolution pluginSolution = MsCrmExportedSolution.LoadExportedSolutionFromZip(Path.Combine(AppContext.Instance.InstallationDirectory, "Essentials", "BELMETIXcomNoSandboxPlugin.zip"), AppContext.Instance.ManagedConnection);
                            // The plugin package is imported on every save that gets this far
                            // while UsePlugin is true, not only when the plugin setting changed.
                            // The package path is built with Path.Combine from
                            // AppContext.Instance.InstallationDirectory and the Essentials folder,
                            // so separators are added between the parts.
                            bool bPluginImported = pluginSolution.ImportAsProtected(false);
                            if (!bPluginImported)
                            {
                                FrmShowImport.ShowDialog(pluginSolution);
                                throw new Exception("Unable to import the solution. Please check the log file for further information");
                            }
                        }

                        // settingsChanked records whether any step edited exportedSolution or its
                        // plugin steps. It alone decides whether the solution is imported at the
                        // end. A step that edits the solution but does not set it would leave that
                        // edit unimported.
                        bool settingsChanked = false;

                        // isManaged is set only by the print button rebuild. It makes the import
                        // step delete the all-entities solution first. Other changes, such as
                        // navigation links or advanced buttons, are imported without that
                        // deletion.
                        bool isManaged = false;

                        if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("SettingsController.Save entity loop"); }

                        // Completes the document model before the entity loop, so
                        // Document.HasChanged can decide below whether the buttons must be
                        // rebuilt.
                        Document.Complete(exportedSolution.Customization);
                        // Runs once for every customizable entity, selected or not. Entities that
                        // are not selected have their buttons, links and per-entity keys removed
                        // here.
                        foreach (EntityMetadata customEntity in AppContext.Instance.METADATA.CustomizeableEntities)
                        {
                            // Any change to the print button settings rebuilds the buttons for
                            // every entity. isManaged then causes the existing all-entities
                            // solution to be deleted before the import.
                            if (printInWordButtonEntities.HasChanged || printInWordButtonName.HasChanged || useSplitButtons.HasChanged || useFlyoutButtons.HasChanged || Document.HasChanged)
                            {
                                // The condition reads only global flags, never the current entity,
                                // so it is true either for every entity or for none. Both flags
                                // are set on the first pass and stay set. In that case every
                                // customizable entity either gets the print buttons or loses them
                                // in this loop.
                                settingsChanked = true;
                                isManaged = true;

                                // The selected branch reaches the entity through Entities[name]
                                // and creates missing groups through CreateOrRetrieve. The removal
                                // branch first checks Entities.Contains, so an unselected entity
                                // that is missing from the solution is left untouched.
                                if (PrintInWordButtonEntities.Contains(customEntity.LogicalName))
                                {
                                    // Three ribbon locations are kept in step for each entity: the
                                    // main grid, subgrids and the record form. Each location has
                                    // its own id prefix. For example, the account grid button id
                                    // is PRINTINWORDBUTTONGRIDID followed by "account", and the
                                    // form id uses PRINTINWORDBUTTONFORMID the same way.
                                    CustomActionGroupGrid ribbonGridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.CreateOrRetrieveGroup();
                                    CustomActionGroupGrid ribbonSubGridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.CreateOrRetrieveSubGridGroup();
                                    CustomActionGroupForm ribbonFormGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Form.CreateOrRetrieveGroup();

                                    // When the button type changes, the old button under the same
                                    // id is removed with DeleteNoCascade. This lets
                                    // CreateOrRetrieve below build the new type, instead of
                                    // returning the old one.
                                    if (useSplitButtons.HasChanged || useFlyoutButtons.HasChanged)
                                    {
                                        // These deletions run only when the button kind changed.
                                        // Without them, a retrieved button of the old kind would
                                        // be reused under the same id. Each location is looked up
                                        // by its prefix plus the logical name, and is skipped when
                                        // no group or no button is found.
                                        if (ribbonGridGroup != null)
                                        {
                                            Button gridButton = ribbonGridGroup.RetrieveButton(PRINTINWORDBUTTONGRIDID + customEntity.LogicalName);
                                            if (gridButton != null)
                                            {
                                                // The type tests run from SplitButton to
                                                // FlyOutButton to plain Button, and each cast calls
                                                // DeleteNoCascade on the matched type. The same
                                                // three-way test is repeated for the subgrid and
                                                // form buttons, and for every removal later in the
                                                // loop.
                                                if (gridButton is SplitButton)
                                                {
                                                    ((SplitButton)gridButton).DeleteNoCascade();
                                                }
                                                else if (gridButton is FlyOutButton)
                                                {
                                                    ((FlyOutButton)gridButton).DeleteNoCascade();
                                                }
                                                else
                                                {
                                                    gridButton.DeleteNoCascade();
                                                }
                                            }
                                        }
                                        if (ribbonSubGridGroup != null)
                                        {
                                            Button subGridButton = ribbonSubGridGroup.RetrieveButton(PRINTINWORDBUTTONSUBGRIDID + customEntity.LogicalName);
                                            if (subGridButton != null)
                                            {
                                                if (subGridButton is SplitButton)
                                                {
                                                    ((SplitButton)subGridButton).DeleteNoCascade();
                                                }
                                                else if (subGridButton is FlyOutButton)
                                                {
                                                    ((FlyOutButton)subGridButton).DeleteNoCascade();
                                                }
                                                else
                                                {
                                                    subGridButton.DeleteNoCascade();
                                                }
                                            }
                                        }
                                        if (ribbonFormGroup != null)
                                        {
                                            Button formButton = ribbonFormGroup.RetrieveButton(PRINTINWORDBUTTONFORMID + customEntity.LogicalName);
                                            if (formButton != null)
                                            {
                                                if (formButton is SplitButton)
                                                {
                                                    ((SplitButton)formButton).DeleteNoCascade();
                                                }
                                                else if (formButton is FlyOutButton)
                                                {
                                                    ((FlyOutButton)formButton).DeleteNoCascade();
                                                }
                                                else
                                                {
                                                    formButton.DeleteNoCascade();
                                                }
                                            }
                                        }
                                        // Also removes buttons left under the Outlook-only ids.
                                        // Any error while removing them is ignored, so the rebuild
                                        // still goes ahead.
                                        try
                                        {
                                            // The Outlook-only ids are written here as literal
                                            // strings, not built from the id constants. These
                                            // buttons are removed with Delete, while the buttons
                                            // before them use DeleteNoCascade. Only RetrieveGroup
                                            // lookups are used, so no group is created just to
                                            // search for a leftover button.
                                            CustomActionGroupGrid gridGroupOutlook = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveGroup();
                                            if (gridGroupOutlook != null)
                                            {
                                                Button gridButtonOutlook = gridGroupOutlook.RetrieveButton("belmetix.dcp.grid.printinword..OutlookOnly." + customEntity.LogicalName);
                                                if (gridButtonOutlook != null)
                                                {
                                                    if (gridButtonOutlook is SplitButton)
                                                    {
                                                        ((SplitButton)gridButtonOutlook).Delete();
                                                    }
                                                    else if (gridButtonOutlook is FlyOutButton)
                                                    {
                                                        ((FlyOutButton)gridButtonOutlook).Delete();
                                                    }
                                                    else
                                                    {
                                                        gridButtonOutlook.Delete();
                                                    }
                                                }
                                            }

                                            // RetrieveSubGridGroup returns a
                                            // CustomActionGroupSubGrid here, while
                                            // CreateOrRetrieveSubGridGroup returns a
                                            // CustomActionGroupGrid. Both are searched with
                                            // RetrieveButton in the same way.
                                            CustomActionGroupSubGrid subGridGroupOutlook = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveSubGridGroup();
                                            if (subGridGroupOutlook != null)
                                            {
                                                Button subGridButtonOutlook = subGridGroupOutlook.RetrieveButton("belmetix.dcp.subgrid.printinword..OutlookOnly." + customEntity.LogicalName);
                                                if (subGridButtonOutlook != null)
                                                {
                                                    if (subGridButtonOutlook is SplitButton)
                                                    {
                                                        ((SplitButton)subGridButtonOutlook).Delete();
                                                    }
                                                    else if (subGridButtonOutlook is FlyOutButton)
                                                    {
                                                        ((FlyOutButton)subGridButtonOutlook).Delete();
                                                    }
                                                    else
                                                    {
                                                        subGridButtonOutlook.Delete();
                                                    }
                                                }
                                            }

                                            CustomActionGroupForm formGroupOutlook = exportedSolution.Customization.Entities[customEntity.LogicalName].Form.RetrieveGroup();
                                            if (formGroupOutlook != null)
                                            {
                                                Button formButtonOutlook = formGroupOutlook.RetrieveButton("belmetix.dcp.form.printinword..OutlookOnly." + customEntity.LogicalName);
                                                if (formButtonOutlook != null)
                                                {
                                                    if (formButtonOutlook is SplitButton)
                                                    {
                                                        ((SplitButton)formButtonOutlook).Delete();
                                                    }
                                                    else if (formButtonOutlook is FlyOutButton)
                                                    {
                                                        ((FlyOutButton)formButtonOutlook).Delete();
                                                    }
                                                    else
                                                    {
                                                        formButtonOutlook.Delete();
                                                    }
                                                }
                                            }
                                        }
                                        catch { }
                                    }
                                    if (UseSplitButtons)
                                    {
                                        // Split buttons are shown only in the web client. The
                                        // plain buttons created further down are then limited to
                                        // Outlook, so the two never show in the same client.
                                        RuleDefinitions.eDisplayRoles splitButtonDisplayRoles = RuleDefinitions.eDisplayRoles.WEB;

                                        // The groups are fetched again if the deletion above left
                                        // them missing, so the split buttons always have a parent
                                        // group.
                                        if (exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveGroup() == null)
                                        {
                                            ribbonGridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.CreateOrRetrieveGroup();
                                        }
                                        if (exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveSubGridGroup() == null)
                                        {
                                            ribbonSubGridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.CreateOrRetrieveSubGridGroup();
                                        }
                                        if (exportedSolution.Customization.Entities[customEntity.LogicalName].Form.RetrieveGroup() == null)
                                        {
                                            ribbonFormGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Form.CreateOrRetrieveGroup();
                                        }

                                        // The grid split button uses gridEnableRoles and the
                                        // web-only display roles. Its label, tooltip title and
                                        // tooltip description all take PrintInWordButtonName, so
                                        // renaming the button updates all three the next time the
                                        // buttons are rebuilt.
                                        SplitButton gridSplitButton = ribbonGridGroup.CreateOrRetrieveSplitButton(PRINTINWORDBUTTONGRIDID + customEntity.LogicalName, gridEnableRoles, splitButtonDisplayRoles);
                                        gridSplitButton.SetLabel(PrintInWordButtonName);
                                        gridSplitButton.SetToolTipDescription(PrintInWordButtonName);
                                        gridSplitButton.SetToolTipTitle(PrintInWordButtonName);
                                        // Each image goes through OnRequestImageWrapper, which may
                                        // replace the default web resource for this button id and
                                        // size.
                                        string sImageString = "$webresource:alvoria_Icon16x16";
                                        sImageString = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONGRIDID + customEntity.LogicalName, sImageString, MsCrmCustomizationsXML.eImgSize.SMALLICON);
                                        gridSplitButton.SetImage16x16(sImageString);
                                        sImageString = "$webresource:alvoria_Icon32x32";
                                        sImageString = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONGRIDID + customEntity.LogicalName, sImageString, MsCrmCustomizationsXML.eImgSize.LARGEICON);
                                        gridSplitButton.SetImage32x32(sImageString);

                                        // The fill menu action gets the flyout flag as the text
                                        // "true" or "false" taken from UseFlyoutButtons.
                                        Dictionary<CommandDefinition.eJavaScriptCommands, string> parameter = new Dictionary<CommandDefinition.eJavaScriptCommands, string>();
                                        // Only CLICKMENUCOMMAND and USEFLYOUT carry values.
                                        // COMMANDPROPERTIES, SELECTEDENTITY and SELECTEDENTITIES
                                        // are added with null values. The click menu value is the
                                        // grid split button's own id followed by
                                        // ".Command.ClickMenu".
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.COMMANDPROPERTIES, null);
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITY, null);
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.CLICKMENUCOMMAND, gridSplitButton.Id + ".Command.ClickMenu"); //the menu button is used because of only using one action (than the js won't be loaded twice)
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITIES, null);
                                        if (UseFlyoutButtons)
                                        {
                                            parameter.Add(CommandDefinition.eJavaScriptCommands.USEFLYOUT, "true");
                                        }
                                        else
                                        {
                                            parameter.Add(CommandDefinition.eJavaScriptCommands.USEFLYOUT, "false");
                                        }

                                        // The fill menu action takes the library and function from
                                        // the RibbonExtensionLibrary and RibbonFillMenuCommand
                                        // fields, together with the parameter dictionary. The
                                        // click menu action always calls the fixed OnClickMenuItem
                                        // function in the same library.
                                        gridSplitButton.SetFillMenuAction(RibbonExtensionLibrary, RibbonFillMenuCommand, parameter);
                                        gridSplitButton.SetClickMenuAction(RibbonExtensionLibrary, "alvoriaDcpTemplateButton.OnClickMenuItem");

                                        // Grid and subgrid actions take four mapping parameters:
                                        // grid type, selected entities, target entity type name
                                        // and selected entity. The list is built in that order for
                                        // each location.
                                        List<CommandDefinition.eJavaScriptCommands> mappingParametersGrid = new List<CommandDefinition.eJavaScriptCommands>();
                                        mappingParametersGrid.Add(CommandDefinition.eJavaScriptCommands.GRIDTYPE);
                                        mappingParametersGrid.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITIES);
                                        mappingParametersGrid.Add(CommandDefinition.eJavaScriptCommands.TARGETENTITYTYPENAME);
                                        mappingParametersGrid.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITY);

                                        // The grid action is either the template viewer script or
                                        // the library function. The same grid parameters are
                                        // passed in both cases.
                                        if (!UseSilverLightTemplateViewer)
                                        {
                                            gridSplitButton.SetAction("alvoria_dcp_js_jslibrary", "DCP.Lib_Registry.printFromGrid", mappingParametersGrid);
                                        }
                                        else
                                        {
                                            gridSplitButton.SetAction("alvoria_DCPTemplateViewer/TemplateViewerAction.js", "StartTemplateViewer", mappingParametersGrid);
                                        }

                                        // The subgrid split button mirrors the grid one. It uses
                                        // the subgrid id prefix and the subgrid group, but the
                                        // same gridEnableRoles and web-only display roles.
                                        SplitButton subgridSplitButton = ribbonSubGridGroup.CreateOrRetrieveSplitButton(PRINTINWORDBUTTONSUBGRIDID + customEntity.LogicalName, gridEnableRoles, splitButtonDisplayRoles);
                                        subgridSplitButton.SetLabel(PrintInWordButtonName);
                                        subgridSplitButton.SetToolTipDescription(PrintInWordButtonName);
                                        subgridSplitButton.SetToolTipTitle(PrintInWordButtonName);
                                        sImageString = "$webresource:alvoria_Icon16x16";
                                        sImageString = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONSUBGRIDID + customEntity.LogicalName, sImageString, MsCrmCustomizationsXML.eImgSize.SMALLICON);
                                        subgridSplitButton.SetImage16x16(sImageString);
                                        sImageString = "$webresource:alvoria_Icon32x32";
                                        sImageString = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONSUBGRIDID + customEntity.LogicalName, sImageString, MsCrmCustomizationsXML.eImgSize.LARGEICON);
                                        subgridSplitButton.SetImage32x32(sImageString);

                                        // A new dictionary is built for each button, because
                                        // Dictionary.Add throws ArgumentException for a key that
                                        // is already present, so the grid dictionary cannot be
                                        // filled again. USEFLYOUT is again the text "true" or
                                        // "false" taken from UseFlyoutButtons.
                                        parameter = new Dictionary<CommandDefinition.eJavaScriptCommands, string>();
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.COMMANDPROPERTIES, null);
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITY, null);
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.CLICKMENUCOMMAND, gridSplitButton.Id + ".Command.ClickMenu"); //the menu button is used because of only using one action (than the js won't be loaded twice)
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITIES, null);
                                        if (UseFlyoutButtons)
                                        {
                                            parameter.Add(CommandDefinition.eJavaScriptCommands.USEFLYOUT, "true");
                                        }
                                        else
                                        {
                                            parameter.Add(CommandDefinition.eJavaScriptCommands.USEFLYOUT, "false");
                                        }

                                        subgridSplitButton.SetFillMenuAction(RibbonExtensionLibrary, RibbonFillMenuCommand, parameter);
                                        subgridSplitButton.SetClickMenuAction(RibbonExtensionLibrary, "alvoriaDcpTemplateButton.OnClickMenuItem");

                                        List<CommandDefinition.eJavaScriptCommands> mappingParametersSubGrid = new List<CommandDefinition.eJavaScriptCommands>();
                                        mappingParametersSubGrid.Add(CommandDefinition.eJavaScriptCommands.GRIDTYPE);
                                        mappingParametersSubGrid.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITIES);
                                        mappingParametersSubGrid.Add(CommandDefinition.eJavaScriptCommands.TARGETENTITYTYPENAME);
                                        mappingParametersSubGrid.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITY);
                                        // This test checks UseSilverLightTemplateViewer directly
                                        // instead of its negation, but the mapping matches the
                                        // grid button: the template viewer script when it is true,
                                        // and the printFromGrid library function otherwise.
                                        if (UseSilverLightTemplateViewer)
                                        {
                                            subgridSplitButton.SetAction("alvoria_DCPTemplateViewer/TemplateViewerAction.js", "StartTemplateViewer", mappingParametersSubGrid);
                                        }
                                        else
                                        {
                                            subgridSplitButton.SetAction("alvoria_dcp_js_jslibrary", "DCP.Lib_Registry.printFromGrid", mappingParametersSubGrid);
                                        }


                                        // The form split button uses formEnableRoles, not the grid
                                        // roles, together with the same web-only display roles and
                                        // the form group.
                                        SplitButton formSplitButton = ribbonFormGroup.CreateOrRetrieveSplitButton(PRINTINWORDBUTTONFORMID + customEntity.LogicalName, formEnableRoles, splitButtonDisplayRoles);
                                        formSplitButton.SetLabel(PrintInWordButtonName);
                                        formSplitButton.SetToolTipDescription(PrintInWordButtonName);
                                        formSplitButton.SetToolTipTitle(PrintInWordButtonName);
                                        sImageString = "$webresource:alvoria_Icon16x16";
                                        sImageString = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONFORMID + customEntity.LogicalName, sImageString, MsCrmCustomizationsXML.eImgSize.SMALLICON);
                                        formSplitButton.SetImage16x16(sImageString);
                                        sImageString = "$webresource:alvoria_Icon32x32";
                                        sImageString = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONFORMID + customEntity.LogicalName, sImageString, MsCrmCustomizationsXML.eImgSize.LARGEICON);
                                        formSplitButton.SetImage32x32(sImageString);

                                        parameter = new Dictionary<CommandDefinition.eJavaScriptCommands, string>();
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.COMMANDPROPERTIES, null);
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITY, null);
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.CLICKMENUCOMMAND, gridSplitButton.Id + ".Command.ClickMenu"); //the menu button is used because of only using one action (than the js won't be loaded twice)
                                        parameter.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITIES, null);
                                        if (UseFlyoutButtons)
                                        {
                                            parameter.Add(CommandDefinition.eJavaScriptCommands.USEFLYOUT, "true");
                                        }
                                        else
                                        {
                                            parameter.Add(CommandDefinition.eJavaScriptCommands.USEFLYOUT, "false");
                                        }

                                        formSplitButton.SetFillMenuAction(RibbonExtensionLibrary, RibbonFillMenuCommand, parameter);
                                        formSplitButton.SetClickMenuAction(RibbonExtensionLibrary, "alvoriaDcpTemplateButton.OnClickMenuItem");

                                        // The form button takes no mapping parameters, unlike the
                                        // grid and subgrid buttons.
                                        if (UseSilverLightTemplateViewer)
                                        {
                                            formSplitButton.SetAction("alvoria_DCPTemplateViewer/TemplateViewerAction.js", "StartTemplateViewer");
                                        }
                                        else
                                        {
                                            formSplitButton.SetAction("alvoria_dcp_js_jslibrary", "DCP.Lib_Registry.printInWord");
                                        }

                                    }

                                    // An empty suffix keeps the plain button ids. With split
                                    // buttons, ".OutlookOnly." is inserted so the Outlook button
                                    // can exist next to the split button in the same group.
                                    string sOutlook = "";
                                    if (UseSplitButtons)
                                    {
                                        // These assignments change the fields, not local values.
                                        // They stay OUTLOOK for later entities and for the open
                                        // document button below.
                                        gridDisplayRoles = RuleDefinitions.eDisplayRoles.OUTLOOK;
                                        formDisplayRoles = RuleDefinitions.eDisplayRoles.OUTLOOK;
                                        sOutlook = ".OutlookOnly.";
                                    }


                                    // Plain buttons are always created, with or without split
                                    // buttons. The id is the prefix, then sOutlook, then the
                                    // logical name. With split buttons off, the account grid id is
                                    // PRINTINWORDBUTTONGRIDID followed by "account". With split
                                    // buttons on, ".OutlookOnly." sits between the two, so both
                                    // buttons can exist in one group. The display roles come from
                                    // the gridDisplayRoles field.
                                    Button gridButton2 = ribbonGridGroup.CreateOrRetrieveButton(PRINTINWORDBUTTONGRIDID + sOutlook + customEntity.LogicalName, gridEnableRoles, gridDisplayRoles);
                                    gridButton2.SetLabel(PrintInWordButtonName);
                                    gridButton2.SetToolTipDescription(PrintInWordButtonName);
                                    gridButton2.SetToolTipTitle(PrintInWordButtonName);
                                    string sImageString2 = "$webresource:alvoria_Icon16x16";
                                    // The image request passes the same composed id as the button,
                                    // including sOutlook. This keeps the plain button's images
                                    // separate from those of the split button under the plain id.
                                    sImageString2 = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONGRIDID + sOutlook + customEntity.LogicalName, sImageString2, MsCrmCustomizationsXML.eImgSize.SMALLICON);
                                    gridButton2.SetImage16x16(sImageString2);
                                    sImageString2 = "$webresource:alvoria_Icon32x32";
                                    sImageString2 = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONGRIDID + sOutlook + customEntity.LogicalName, sImageString2, MsCrmCustomizationsXML.eImgSize.LARGEICON);
                                    gridButton2.SetImage32x32(sImageString2);
                                    // One mapping list serves both the grid and subgrid plain
                                    // buttons, since both take the same four parameters. The form
                                    // button passes none.
                                    List<CommandDefinition.eJavaScriptCommands> mappingParameters = new List<CommandDefinition.eJavaScriptCommands>();
                                    mappingParameters.Add(CommandDefinition.eJavaScriptCommands.GRIDTYPE);
                                    mappingParameters.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITIES);
                                    mappingParameters.Add(CommandDefinition.eJavaScriptCommands.TARGETENTITYTYPENAME);
                                    mappingParameters.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITY);
                                    if (UseSilverLightTemplateViewer)
                                    {
                                        gridButton2.SetAction("alvoria_DCPTemplateViewer/TemplateViewerAction.js", "StartTemplateViewer", mappingParameters);
                                    }
                                    else
                                    {
                                        gridButton2.SetAction("alvoria_dcp_js_jslibrary", "DCP.Lib_Registry.printFromGrid", mappingParameters);
                                    }


                                    // The subgrid plain button uses gridEnableRoles and
                                    // gridDisplayRoles, like the grid button. There are no
                                    // separate subgrid roles.
                                    Button subgridButton = ribbonSubGridGroup.CreateOrRetrieveButton(PRINTINWORDBUTTONSUBGRIDID + sOutlook + customEntity.LogicalName, gridEnableRoles, gridDisplayRoles);
                                    subgridButton.SetLabel(PrintInWordButtonName);
                                    subgridButton.SetToolTipDescription(PrintInWordButtonName);
                                    subgridButton.SetToolTipTitle(PrintInWordButtonName);
                                    sImageString2 = "$webresource:alvoria_Icon16x16";
                                    sImageString2 = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONSUBGRIDID + sOutlook + customEntity.LogicalName, sImageString2, MsCrmCustomizationsXML.eImgSize.SMALLICON);
                                    subgridButton.SetImage16x16(sImageString2);
                                    sImageString2 = "$webresource:alvoria_Icon32x32";
                                    sImageString2 = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONSUBGRIDID + sOutlook + customEntity.LogicalName, sImageString2, MsCrmCustomizationsXML.eImgSize.LARGEICON);
                                    subgridButton.SetImage32x32(sImageString2);
                                    if (UseSilverLightTemplateViewer)
                                    {
                                        subgridButton.SetAction("alvoria_DCPTemplateViewer/TemplateViewerAction.js", "StartTemplateViewer", mappingParameters);
                                    }
                                    else
                                    {
                                        subgridButton.SetAction("alvoria_dcp_js_jslibrary", "DCP.Lib_Registry.printFromGrid", mappingParameters);
                                    }


                                    // The form plain button uses formEnableRoles and
                                    // formDisplayRoles. It calls its action without mapping
                                    // parameters, choosing either the template viewer script or
                                    // the printInWord library function.
                                    Button formButton2 = ribbonFormGroup.CreateOrRetrieveButton(PRINTINWORDBUTTONFORMID + sOutlook + customEntity.LogicalName, formEnableRoles, formDisplayRoles);
                                    formButton2.SetLabel(PrintInWordButtonName);
                                    formButton2.SetToolTipDescription(PrintInWordButtonName);
                                    formButton2.SetToolTipTitle(PrintInWordButtonName);
                                    sImageString2 = "$webresource:alvoria_Icon16x16";
                                    sImageString2 = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONFORMID + sOutlook + customEntity.LogicalName, sImageString2, MsCrmCustomizationsXML.eImgSize.SMALLICON);
                                    formButton2.SetImage16x16(sImageString2);
                                    sImageString2 = "$webresource:alvoria_Icon32x32";
                                    sImageString2 = exportedSolution.Customization.OnRequestImageWrapper(PRINTINWORDBUTTONFORMID + sOutlook + customEntity.LogicalName, sImageString2, MsCrmCustomizationsXML.eImgSize.LARGEICON);
                                    formButton2.SetImage32x32(sImageString2);
                                    if (UseSilverLightTemplateViewer)
                                    {
                                        formButton2.SetAction("alvoria_DCPTemplateViewer/TemplateViewerAction.js", "StartTemplateViewer");
                                    }
                                    else
                                    {
                                        formButton2.SetAction("alvoria_dcp_js_jslibrary", "DCP.Lib_Registry.printInWord");
                                    }
                                }
                                else if (exportedSolution.Customization.Entities.Contains(customEntity.LogicalName))
                                {
                                    //delete ribbon buttons
                                    CustomActionGroupGrid gridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveGroup();
                                    // For an unselected entity, only RetrieveGroup is used, so
                                    // removing a button never creates an empty group. Buttons
                                    // under the plain ids are removed first, then any left under
                                    // the Outlook-only ids.
                                    if (gridGroup != null)
                                    {
                                        Button gridButton = gridGroup.RetrieveButton(PRINTINWORDBUTTONGRIDID + customEntity.LogicalName);
                                        if (gridButton != null)
                                        {
                                            if (gridButton is SplitButton)
                                            {
                                                ((SplitButton)gridButton).Delete();
                                            }
                                            else if (gridButton is FlyOutButton)
                                            {
                                                ((FlyOutButton)gridButton).Delete();
                                            }
                                            else
                                            {
                                                gridButton.Delete();
                                            }
                                        }
                                    }
                                    CustomActionGroupSubGrid subGridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveSubGridGroup();
                                    if (subGridGroup != null)
                                    {
                                        Button subGridButton = subGridGroup.RetrieveButton(PRINTINWORDBUTTONSUBGRIDID + customEntity.LogicalName);
                                        if (subGridButton != null)
                                        {
                                            if (subGridButton is SplitButton)
                                            {
                                                ((SplitButton)subGridButton).Delete();
                                            }
                                            else if (subGridButton is FlyOutButton)
                                            {
                                                ((FlyOutButton)subGridButton).Delete();
                                            }
                                            else
                                            {
                                                subGridButton.Delete();
                                            }
                                        }
                                    }
                                    CustomActionGroupForm formGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Form.RetrieveGroup();
                                    if (formGroup != null)
                                    {
                                        Button formButton = formGroup.RetrieveButton(PRINTINWORDBUTTONFORMID + customEntity.LogicalName);
                                        if (formButton != null)
                                        {
                                            if (formButton is SplitButton)
                                            {
                                                ((SplitButton)formButton).Delete();
                                            }
                                            else if (formButton is FlyOutButton)
                                            {
                                                ((FlyOutButton)formButton).Delete();
                                            }
                                            else
                                            {
                                                formButton.Delete();
                                            }
                                        }
                                    }

                                    //delete if outlook was used
                                    CustomActionGroupGrid gridGroupOutlook = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveGroup();
                                    // The Outlook-only ids are checked even when split buttons are
                                    // off. Any such button still present in the solution is
                                    // removed along with the plain one.
                                    if (gridGroupOutlook != null)
                                    {
                                        Button gridButtonOutlook = gridGroupOutlook.RetrieveButton("belmetix.dcp.grid.printinword..OutlookOnly." + customEntity.LogicalName);
                                        if (gridButtonOutlook != null)
                                        {
                                            if (gridButtonOutlook is SplitButton)
                                            {
                                                ((SplitButton)gridButtonOutlook).Delete();
                                            }
                                            else if (gridButtonOutlook is FlyOutButton)
                                            {
                                                ((FlyOutButton)gridButtonOutlook).Delete();
                                            }
                                            else
                                            {
                                                gridButtonOutlook.Delete();
                                            }
                                        }
                                    }

                                    CustomActionGroupSubGrid subGridGroupOutlook = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveSubGridGroup();
                                    if (subGridGroupOutlook != null)
                                    {
                                        Button subGridButtonOutlook = subGridGroupOutlook.RetrieveButton("belmetix.dcp.subgrid.printinword..OutlookOnly." + customEntity.LogicalName);
                                        if (subGridButtonOutlook != null)
                                        {
                                            if (subGridButtonOutlook is SplitButton)
                                            {
                                                ((SplitButton)subGridButtonOutlook).Delete();
                                            }
                                            else if (subGridButtonOutlook is FlyOutButton)
                                            {
                                                ((FlyOutButton)subGridButtonOutlook).Delete();
                                            }
                                            else
                                            {
                                                subGridButtonOutlook.Delete();
                                            }
                                        }
                                    }

                                    CustomActionGroupForm formGroupOutlook = exportedSolution.Customization.Entities[customEntity.LogicalName].Form.RetrieveGroup();
                                    if (formGroupOutlook != null)
                                    {
                                        Button formButtonOutlook = formGroupOutlook.RetrieveButton("belmetix.dcp.form.printinword..OutlookOnly." + customEntity.LogicalName);
                                        if (formButtonOutlook != null)
                                        {
                                            if (formButtonOutlook is SplitButton)
                                            {
                                                ((SplitButton)formButtonOutlook).Delete();
                                            }
                                            else if (formButtonOutlook is FlyOutButton)
                                            {
                                                ((FlyOutButton)formButtonOutlook).Delete();
                                            }
                                            else
                                            {
                                                formButtonOutlook.Delete();
                                            }
                                        }
                                    }
                                }
                            }

                            // This runs for every customizable entity whenever the advanced
                            // settings changed, whether or not the entity is selected for the
                            // print button. It is independent of the print button rebuild.
                            if (AdvancedButtonSettings.HasChanged)
                            {
                                settingsChanked = true;
                                // Only this entity's advanced buttons are taken from the shared
                                // settings. An empty result removes every ".custom." button from
                                // the entity.
                                List<KeyValuePair<String, AdvancedButtonSettings2>> advancedButtonSettings = AdvancedButtonForm.GetButtonsForEntity(customEntity.LogicalName, AdvancedButtonSettings);

                                if (advancedButtonSettings.Count > 0)
                                {
                                    //Add advanced buttons
                                    CustomActionGroupGrid gridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveGroup();
                                    if (gridGroup != null)
                                    {
                                        // All existing ".custom." buttons are deleted before they
                                        // are recreated. Buttons removed from the settings
                                        // therefore do not remain in the ribbon.
                                        List<Button> toDelete = gridGroup.RetrieveButtons(PRINTINWORDBUTTONGRIDID + customEntity.LogicalName + ".custom.");
                                        // RetrieveButtons is given an id prefix ending in
                                        // ".custom.", so one call collects every custom button of
                                        // this location and entity for deletion.
                                        foreach (Button button in toDelete)
                                        {
                                            button.Delete();
                                        }
                                    }
                                    CustomActionGroupGrid subGridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveSubGridGroup();
                                    if (subGridGroup != null)
                                    {
                                        List<Button> toDelete = subGridGroup.RetrieveButtons(PRINTINWORDBUTTONSUBGRIDID + customEntity.LogicalName + ".custom.");
                                        foreach (Button button in toDelete)
                                        {
                                            button.Delete();
                                        }
                                    }
                                    CustomActionGroupForm formGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Form.RetrieveGroup();
                                    if (formGroup != null)
                                    {
                                        List<Button> toDelete = formGroup.RetrieveButtons(PRINTINWORDBUTTONFORMID + customEntity.LogicalName + ".custom.");
                                        foreach (Button button in toDelete)
                                        {
                                            button.Delete();
                                        }
                                    }

                                    foreach (KeyValuePair<String, AdvancedButtonSettings2> advancedButtonSetting in advancedButtonSettings)
                                    {
                                        // CreateOrRetrieveGroup is called once per setting. After
                                        // the first call it returns the existing group, so all
                                        // custom buttons of one entity share one group per
                                        // location. For example, the prefix, "account", ".custom."
                                        // and a UniqueId of "ab12" give a grid button id ending in
                                        // ".custom.AB12".
                                        gridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.CreateOrRetrieveGroup();

                                        // The button id ends in the setting Id in upper case, so
                                        // ids that differ only in case point to the same button.
                                        // These buttons are shown in the CRM client only.
                                        Button btn = gridGroup.CreateOrRetrieveButton(PRINTINWORDBUTTONGRIDID + customEntity.LogicalName + ".custom." + advancedButtonSetting.Value.UniqueId.ToUpper(), gridEnableRoles, RuleDefinitions.eDisplayRoles.CRM);
                                        btn.SetLabel(advancedButtonSetting.Value.ButtonName);
                                        btn.SetToolTipDescription(advancedButtonSetting.Value.ButtonName);
                                        btn.SetToolTipTitle(advancedButtonSetting.Value.ButtonName);
                                        List<CommandDefinition.eJavaScriptCommands> mappingParameters = new List<CommandDefinition.eJavaScriptCommands>();
                                        mappingParameters.Add(CommandDefinition.eJavaScriptCommands.GRIDTYPE);
                                        mappingParameters.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITIES);
                                        mappingParameters.Add(CommandDefinition.eJavaScriptCommands.TARGETENTITYTYPENAME);
                                        mappingParameters.Add(CommandDefinition.eJavaScriptCommands.SELECTEDENTITY);
                                        // The action uses the JavaScript library and function
                                        // named in the setting itself, not the fixed print
                                        // library. The grid and subgrid buttons both pass the
                                        // shared mapping list.
                                        btn.SetAction(advancedButtonSetting.Value.JsLibrary, advancedButtonSetting.Value.JsFunction, mappingParameters);

                                        subGridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.CreateOrRetrieveSubGridGroup();

                                        Button subBtn = subGridGroup.CreateOrRetrieveButton(PRINTINWORDBUTTONSUBGRIDID + customEntity.LogicalName + ".custom." + advancedButtonSetting.Value.UniqueId.ToUpper(), gridEnableRoles, RuleDefinitions.eDisplayRoles.CRM);
                                        subBtn.SetLabel(advancedButtonSetting.Value.ButtonName);
                                        subBtn.SetToolTipDescription(advancedButtonSetting.Value.ButtonName);
                                        subBtn.SetToolTipTitle(advancedButtonSetting.Value.ButtonName);
                                        subBtn.SetAction(advancedButtonSetting.Value.JsLibrary, advancedButtonSetting.Value.JsFunction, mappingParameters);

                                        formGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Form.CreateOrRetrieveGroup();

                                        // The form custom button uses formEnableRoles and the CRM
                                        // display roles. Like the print form button, it calls its
                                        // action without mapping parameters.
                                        Button formBtn = formGroup.CreateOrRetrieveButton(PRINTINWORDBUTTONFORMID + customEntity.LogicalName + ".custom." + advancedButtonSetting.Value.UniqueId.ToUpper(), formEnableRoles, RuleDefinitions.eDisplayRoles.CRM);
                                        formBtn.SetLabel(advancedButtonSetting.Value.ButtonName);
                                        formBtn.SetToolTipDescription(advancedButtonSetting.Value.ButtonName);
                                        formBtn.SetToolTipTitle(advancedButtonSetting.Value.ButtonName);
                                        formBtn.SetAction(advancedButtonSetting.Value.JsLibrary, advancedButtonSetting.Value.JsFunction);
                                    }
                                }
                                else
                                {
                                    // With no advanced buttons for this entity, the removal runs
                                    // only if the entity is in the solution. Each returned button
                                    // is checked for null before Delete.
                                    if (exportedSolution.Customization.Entities.Contains(customEntity.LogicalName))
                                    {
                                        CustomActionGroupGrid gridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveGroup();
                                        if (gridGroup != null)
                                        {
                                            List<Button> toDelete = gridGroup.RetrieveButtons(PRINTINWORDBUTTONGRIDID + customEntity.LogicalName + ".custom.");
                                            foreach (Button button in toDelete)
                                            {
                                                if (button != null)
                                                {
                                                    button.Delete();
                                                }
                                            }
                                        }
                                        CustomActionGroupSubGrid subGridGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Grid.RetrieveSubGridGroup();
                                        if (subGridGroup != null)
                                        {
                                            List<Button> toDelete = subGridGroup.RetrieveButtons(PRINTINWORDBUTTONSUBGRIDID + customEntity.LogicalName + ".custom.");
                                            foreach (Button button in toDelete)
                                            {
                                                if (button != null)
                                                {
                                                    button.Delete();
                                                }
                                            }
                                        }
                                        CustomActionGroupForm formGroup = exportedSolution.Customization.Entities[customEntity.LogicalName].Form.RetrieveGroup();
                                        if (formGroup != null)
                                        {
                                            List<Button> toDelete = formGroup.RetrieveButtons(PRINTINWORDBUTTONFORMID + customEntity.LogicalName + ".custom.");
                                            foreach (Button button in toDelete)
                                            {
                                                if (button != null)
                                                {
                                                    button.Delete();
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (FileExplorerDocumentsEntities.HasChanged || fileExplorerDocumentsNavBarName.HasChanged)
                            {
                                settingsChanked = true;

                                // The navigation link is created for selected entities and deleted
                                // for the others. The delete runs only when the entity already has
                                // a navigation bar, so no empty bar is created.
                                if (FileExplorerDocumentsEntities.Contains(customEntity.LogicalName))
                                {
                                    // CreateOrRetrieveProductLink adds the navigation link under
                                    // FXDOCUMENTSNAVBARITEMNAME with its web resource, or returns
                                    // the existing link. The title is set only for
                                    // exportedSolution.Language, so a new
                                    // FileExplorerDocumentsNavBarName changes the title in that
                                    // one language.
                                    NavBarItem fileExplorerDocuments = exportedSolution.Customization.Entities[customEntity.LogicalName].NavBar.CreateOrRetrieveProductLink(FXDOCUMENTSNAVBARITEMNAME, "alvoria_WebApplicationPreloaderDCPFX", true);
                                    fileExplorerDocuments.SetLanguageTitle(exportedSolution.Language, FileExplorerDocumentsNavBarName);
                                }
                                else if (exportedSolution.Customization.Entities.Contains(customEntity.LogicalName) && exportedSolution.Customization.Entities[customEntity.LogicalName].HasNavBar())
                                {
                                    NavBarItem deleteItem = exportedSolution.Customization.Entities[customEntity.LogicalName].NavBar.RetrieveProductLink(FXDOCUMENTSNAVBARITEMNAME);
                                    if (deleteItem != null)
                                    {
                                        deleteItem.Delete();
                                    }
                                }
                            }

                            // The SharePoint link follows the same create-or-delete rule under
                            // SPSDOCUMENTSNAVBARITEMNAME. It is triggered by a change to the
                            // SharePoint entity list or to its navigation name.
                            if (SharePointDocumentsEntities.HasChanged || sharePointDocumentsNavBarName.HasChanged)
                            {
                                settingsChanked = true;

                                if (SharePointDocumentsEntities.Contains(customEntity.LogicalName))
                                {
                                    NavBarItem fileExplorerDocuments = exportedSolution.Customization.Entities[customEntity.LogicalName].NavBar.CreateOrRetrieveProductLink(SPSDOCUMENTSNAVBARITEMNAME, "alvoria_WebApplicationPreloaderDCPSPS", true);
                                    fileExplorerDocuments.SetLanguageTitle(exportedSolution.Language, SharePointDocumentsNavBarName);
                                }
                                else if (exportedSolution.Customization.Entities.Contains(customEntity.LogicalName) && exportedSolution.Customization.Entities[customEntity.LogicalName].HasNavBar())
                                {
                                    NavBarItem deleteItem = exportedSolution.Customization.Entities[customEntity.LogicalName].NavBar.RetrieveProductLink(SPSDOCUMENTSNAVBARITEMNAME);
                                    if (deleteItem != null)
                                    {
                                        deleteItem.Delete();
                                    }
                                }
                            }

                            // The summary XML is always stored per entity as "DocumentSummary"
                            // plus the logical name. The navigation link is added or removed only
                            // for managed entities.
                            if (DocumentSummarySettings.HasChanged)
                            {
                                settingsChanked = true;
                                if (DocumentSummarySettings.ContainsKey(customEntity.LogicalName))
                                {
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("DocumentSummary" + customEntity.LogicalName, DocumentSummarySettings[customEntity.LogicalName].OuterXml);
                                    // IsManaged is read through .Value, so it must hold a value
                                    // for every customizable entity: a null would throw
                                    // InvalidOperationException and end the save. The summary XML
                                    // is stored whether or not the entity is managed. Only the
                                    // navigation link depends on IsManaged, and its title is the
                                    // fixed text "Document Summary".
                                    if (customEntity.IsManaged.Value)
                                    {
                                        NavBarItem fileExplorerDocuments = exportedSolution.Customization.Entities[customEntity.LogicalName].NavBar.CreateOrRetrieveProductLink(DOCSUMNAVBARITEMNAME, "alvoria_WebApplicationPreloaderDCPDS", true);
                                        fileExplorerDocuments.SetLanguageTitle(exportedSolution.Language, "Document Summary");
                                    }
                                }
                                else
                                {
                                    // Every unselected entity has its summary key deleted each
                                    // time the summary settings change, whether or not a key was
                                    // stored for it.
                                    AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("DocumentSummary" + customEntity.LogicalName);
                                    if (customEntity.IsManaged.Value && exportedSolution.Customization.Entities.Contains(customEntity.LogicalName) && exportedSolution.Customization.Entities[customEntity.LogicalName].HasNavBar())
                                    {
                                        NavBarItem deleteItem = exportedSolution.Customization.Entities[customEntity.LogicalName].NavBar.RetrieveProductLink(DOCSUMNAVBARITEMNAME);
                                        if (deleteItem != null)
                                        {
                                            deleteItem.Delete();
                                        }
                                    }
                                }
                            }

                            // All per-entity SharePoint folder keys are deleted here for every
                            // entity. The current values are written again after the loop, so
                            // entities dropped from the settings end up with no keys.
                            if (SpsFolderEntitySpecificFolders.HasChanged)
                            {
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSFolder" + customEntity.LogicalName);
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSList" + customEntity.LogicalName);
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSListID" + customEntity.LogicalName);
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSSite" + customEntity.LogicalName);
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSListInternalName" + customEntity.LogicalName);
                            }

                            // The same delete-then-rewrite rule applies to the entity-specific
                            // site configuration, relations, site names, file-share folders,
                            // subfolders and display attributes below.
                            if (SpsSitesEntitySpecificConfiguration.HasChanged)
                            {
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSSitesEntitySpecificSiteUrl" + customEntity.LogicalName);
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSSitesEntitySpecificTemplate" + customEntity.LogicalName);
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSSitesEntitySpecificTemplateInternalName" + customEntity.LogicalName);
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSSitesEntitySpecificDocLibName" + customEntity.LogicalName);
                            }

                            if (SpsSitesRelations.HasChanged)
                            {
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSSitesRelation" + customEntity.LogicalName);
                            }

                            if (SpsSitesEntityName.HasChanged)
                            {
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSSitesEntitySiteName" + customEntity.LogicalName);
                            }

                            if (FxEntitySpecificFolders.HasChanged)
                            {
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("FxFolder" + customEntity.LogicalName);
                            }

                            if (SubFolderSettings.HasChanged)
                            {
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("subfolder" + customEntity.LogicalName);
                            }

                            // After the loop, the display attribute keys are written again,
                            // skipping entries equal to DEFAULT_VALUE_STRING. An entity reset to
                            // the default therefore keeps no key.
                            if (DocumentSummaryDisplayAttribute.HasChanged)
                            {
                                AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("DocumentSummaryDisplayAttribute" + customEntity.LogicalName);
                            }

                            // Refreshed after each entity, so the next entity reads the
                            // organization settings after this entity's changes.
                            AppContext.Instance.ORGANIZATIONSETTINGS.Refresh();
                        }

                        // Saved after the loop, because the loop reads Document.HasChanged for
                        // every entity.
                        Document.Save();

                        // Without file-share or SharePoint storage there is nothing to open, so
                        // the open document button is always switched off.
                        if (!UseFxForDocuments && !UseSpsForDocuments)
                        {
                            ShowOpenDocumentButton = false;
                        }
                        // The button is added to or removed from both fax and letter together,
                        // using product links.
                        if (showOpenDocumentButton.HasChanged || openDocumentButtonName.HasChanged)
                        {
                            settingsChanked = true;

                            if (ShowOpenDocumentButton)
                            {
                                // Fax and letter are reached through Entities[...] directly. Both
                                // buttons use one web resource and the formEnableRoles and
                                // formDisplayRoles fields, and take OpenDocumentButtonName for the
                                // label and tooltips. Their fixed ids end in ".fax" and ".letter",
                                // so each entity has exactly one such button.
                                CustomActionGroupForm ca = exportedSolution.Customization.Entities["fax"].Form.CreateOrRetrieveGroup();
                                Button btn = ca.CreateOrRetrieveProductLinkButton("belmetix.dcp.form.opendocument.fax", "alvoria_WebApplicationPreloaderDCPFO", formEnableRoles, formDisplayRoles, true);
                                btn.SetLabel(OpenDocumentButtonName);
                                btn.SetToolTipDescription(OpenDocumentButtonName);
                                btn.SetToolTipTitle(OpenDocumentButtonName);

                                ca = exportedSolution.Customization.Entities["letter"].Form.CreateOrRetrieveGroup();
                                btn = ca.CreateOrRetrieveProductLinkButton("belmetix.dcp.form.opendocument.letter", "alvoria_WebApplicationPreloaderDCPFO", formEnableRoles, formDisplayRoles, true);
                                btn.SetLabel(OpenDocumentButtonName);
                                btn.SetToolTipDescription(OpenDocumentButtonName);
                                btn.SetToolTipTitle(OpenDocumentButtonName);
                            }
                            else
                            {
                                // Removal uses only RetrieveGroup and RetrieveProductLinkButton.
                                // An entity without the group or the button is skipped, and
                                // nothing is created.
                                CustomActionGroupForm ca = exportedSolution.Customization.Entities["fax"].Form.RetrieveGroup();
                                if (ca != null)
                                {
                                    Button btn = ca.RetrieveProductLinkButton("belmetix.dcp.form.opendocument.fax");
                                    if (btn != null)
                                    {
                                        btn.Delete();
                                    }
                                }
                                ca = exportedSolution.Customization.Entities["letter"].Form.RetrieveGroup();
                                if (ca != null)
                                {
                                    Button btn = ca.RetrieveProductLinkButton("belmetix.dcp.form.opendocument.letter");
                                    if (btn != null)
                                    {
                                        btn.Delete();
                                    }
                                }
                            }
                        }
                        // The "Save Settings" label is reported several times. Each call marks the
                        // start of another block of writes to the organization settings.
                        UpdateProgressMethod("Save Settings");
                        // printInWordButtonName is saved here and again further down.
                        useFlyoutButtons.SaveValue();
                        useSplitButtons.SaveValue();
                        printInWordButtonName.SaveValue();
                        openDocumentButtonName.SaveValue();
                        SaveDebugMode();

                        if (FolderDisplayAttribute.HasChanged)
                        {
                            // Every entry in the map is written or deleted, not only the changed
                            // ones, because the whole map is saved whenever it changed. For
                            // example, "account" with "name" stores the key
                            // "FolderDisplayAttributeaccount" with the value "name".
                            foreach (var pair in FolderDisplayAttribute)
                            {
                                String entityName = pair.Key;
                                String attributeName = pair.Value;

                                // DEFAULT_VALUE_STRING means "no override", so the key is removed
                                // instead of being stored.
                                if (attributeName != DEFAULT_VALUE_STRING)
                                {
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("FolderDisplayAttribute" + entityName, attributeName);
                                }
                                else
                                {
                                    AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("FolderDisplayAttribute" + entityName);
                                }
                            }
                        }
                        printInWordButtonName.SaveValue();
                        language.SaveValue();
                        saveTemplatesLocally.SaveValue();
                        namesToCut.SaveValue();
                        dataSourceType.SaveValue();
                        replaceSpecialChars.SaveValue();

                        // Stored as one comma-separated string, for example "account,contact". An
                        // empty list stores "".
                        String additionalEntitiesString = "";
                        foreach (String additionalEntitiesStringEntry in additionalEntities)
                        {
                            additionalEntitiesString += additionalEntitiesStringEntry + ",";
                        }
                        additionalEntitiesString = additionalEntitiesString.Trim(',');
                        AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("AdditionalEntities", additionalEntitiesString);

                        // Like AdditionalEntities, this key is written on every save, changed or
                        // not. Trim(',') removes commas at both ends, so an empty first entry
                        // disappears too: the entries "" and "contact" build ",contact," and store
                        // "contact".
                        String entitiesDontShowString = "";
                        foreach (String entitiesDontShowStringEntry in entitiesDontShow)
                        {
                            entitiesDontShowString += entitiesDontShowStringEntry + ",";
                        }
                        entitiesDontShowString = entitiesDontShowString.Trim(',');
                        AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("EntitiesDontShow", entitiesDontShowString);

                        // The SharePoint switch, unique permissions, HTTPS flag and navigation
                        // name are saved even while SharePoint storage is off.
                        useSpsForDocuments.SaveValue();
                        useUniquePermissions.SaveValue();
                        spsHttps.SaveValue();
                        sharePointDocumentsNavBarName.SaveValue();
                        if (SpsHttps)
                        {
                            // With HTTPS, the client certificate file is read and stored as
                            // Base64, so the whole certificate fits in one text setting.
                            FileStream certificateFile = File.OpenRead(AppContext.CLIENT_CERTIFICATE_PATH);
                            // File.OpenRead throws if the certificate file is missing. That ends
                            // the save in the inner handler, after the settings before this point
                            // have already been written. The buffer is sized from the file length,
                            // cast to int.
                            byte[] certificateFileBytes = new byte[certificateFile.Length];
                            certificateFile.Read(certificateFileBytes, 0, (int)certificateFile.Length);
                            certificateFile.Close();
                            string certificateFileBase64 = Convert.ToBase64String(certificateFileBytes);
                            SpsServerCertificate = certificateFileBase64;
                            spsServerCertificate.SaveValue();
                        }

                        spsServerName.SaveValue();
                        // The save method is stored as its enum member name, for example "Folders"
                        // or "Sites", through the SaveValue overload that takes text.
                        spsSaveMethod.SaveValue(SpsSaveMethod.ToString());
                        // The SharePoint details below are written only while SharePoint storage
                        // is on. When it is off, the old values stay stored.
                        if (UseSpsForDocuments)
                        {
                            useCustomSpsAspxSite.SaveValue();
                            // The custom ASPX file is kept only while the custom page is enabled.
                            // Turning the option off deletes the stored file value.
                            if (UseCustomSpsAspxSite)
                            {
                                spsCustomAspxFile.SaveValue();
                            }
                            else
                            {
                                spsCustomAspxFile.DeleteValue();
                            }
                            // The default folder, list, list id, site and list internal name are
                            // written together on every save while SharePoint is on, whether or
                            // not they changed.
                            spsDocumentsDefaultFolder.SaveValue();
                            spsDocumentsDefaultListId.SaveValue();
                            spsDocumentsDefaultList.SaveValue();
                            spsDocumentsDefaultSite.SaveValue();
                            spsDocumentsDefaultListInternalName.SaveValue();

                            spsNewFolderForEachRowDefault.SaveValue();
                            // Per-entity folder-per-record choices have three states. Selected
                            // stores "true", not selected stores "false", and default deletes the
                            // entity's key.
                            if (SpsNewFolderForEntitiesSelected.HasChanged)
                            {
                                // Entities stored as empty strings are skipped, because they would
                                // produce a key without an entity name.
                                foreach (String entity in SpsNewFolderForEntitiesSelected)
                                {
                                    if (entity != string.Empty)
                                    {
                                        AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSnewFolderForEachRow" + entity, "true");
                                    }
                                }
                            }
                            if (SpsNewFolderForEntitiesNotSelected.HasChanged)
                            {
                                foreach (String entity in SpsNewFolderForEntitiesNotSelected)
                                {
                                    if (entity != string.Empty)
                                    {
                                        AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSNewFolderForEachRow" + entity, "false");
                                        // An entity without per-record folders has its SharePoint
                                        // attributes checked on its own list, or on the default
                                        // list if it has none.
                                        if (SpsFolderEntitySpecificFolders.ContainsKey(entity))
                                        {
                                            VerifySharePointAttributes(SpsFolderEntitySpecificFolders[entity].Site, SpsFolderEntitySpecificFolders[entity].ListId, SpsFolderEntitySpecificFolders[entity].ListInternalName);
                                        }
                                        else
                                        {
                                            VerifySharePointAttributes(SpsDocumentsDefaultSite, SpsDocumentsDefaultListId, SpsDocumentsDefaultListInternalName);
                                        }
                                    }
                                }
                            }
                            if (SpsNewFolderForEntitiesDefault.HasChanged)
                            {
                                foreach (String entity in SpsNewFolderForEntitiesDefault)
                                {
                                    if (entity != string.Empty)
                                    {
                                        AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue("SPSNewFolderForEachRow" + entity);
                                    }
                                }
                            }

                            if (SpsFolderEntitySpecificFolders.HasChanged)
                            {
                                foreach (KeyValuePair<string, ListLocation> entityList in SpsFolderEntitySpecificFolders)
                                {
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSFolder" + entityList.Key, entityList.Value.Folder);
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSList" + entityList.Key, entityList.Value.List);
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSListID" + entityList.Key, entityList.Value.ListId);
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSSite" + entityList.Key, entityList.Value.Site);
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSListInternalName" + entityList.Key, entityList.Value.ListInternalName);

                                    // Entities without per-record folders are checked again here,
                                    // against their own list. If both this map and the
                                    // not-selected list changed, such an entity is checked in both
                                    // loops.
                                    if (SpsNewFolderForEntitiesNotSelected.Contains(entityList.Key))
                                    {
                                        VerifySharePointAttributes(entityList.Value.Site, entityList.Value.ListId, entityList.Value.ListInternalName);
                                    }
                                }
                            }

                            // When per-record folders are switched off as the default, the default
                            // list and every entity-specific list are checked.
                            if (spsNewFolderForEachRowDefault.HasChanged && !SpsNewFolderForEachRowDefault)
                            {
                                VerifySharePointAttributes(SpsDocumentsDefaultSite, SpsDocumentsDefaultListId, SpsDocumentsDefaultListInternalName);
                                foreach (KeyValuePair<string, ListLocation> entityList in SpsFolderEntitySpecificFolders)
                                {
                                    VerifySharePointAttributes(entityList.Value.Site, entityList.Value.ListId, entityList.Value.ListInternalName);
                                }
                            }

                            spsSitesRootSite.SaveValue();
                            // The root template is stored only for the Sites method. The root site
                            // and library name are always stored.
                            if (SpsSaveMethod == Classes.Enums.SpsSaveMethod.Sites)
                            {
                                spsSitesRootTemplate.SaveValue();
                            }
                            spsSitesDocLibName.SaveValue();


                            // The entity-specific site keys were deleted for every entity in the
                            // loop. Here only the entries still in the map are written back, under
                            // the same four key prefixes.
                            if (SpsSitesEntitySpecificConfiguration.HasChanged)
                            {
                                foreach (KeyValuePair<string, Classes.EntitySpecificSiteConfigurationHelper> entityList in SpsSitesEntitySpecificConfiguration)
                                {
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSSitesEntitySpecificSiteUrl" + entityList.Key, entityList.Value.SiteUrl);
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSSitesEntitySpecificTemplate" + entityList.Key, entityList.Value.SpTemplate);
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSSitesEntitySpecificTemplateInternalName" + entityList.Key, entityList.Value.SpTemplateInternalName);
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSSitesEntitySpecificDocLibName" + entityList.Key, entityList.Value.DoclibName);
                                }
                            }

                            // Relations and site names follow the same rule: one key per map
                            // entry, made of the prefix plus the entity name, with the value as
                            // stored in the map.
                            if (SpsSitesRelations.HasChanged)
                            {
                                foreach (KeyValuePair<string, string> element in SpsSitesRelations)
                                {
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSSitesRelation" + element.Key, element.Value);
                                }
                            }

                            if (SpsSitesEntityName.HasChanged)
                            {
                                foreach (KeyValuePair<string, string> element in SpsSitesEntityName)
                                {
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("SPSSitesEntitySiteName" + element.Key, element.Value);
                                }
                            }
                        }

                        UpdateProgressMethod("Save Settings");
                        // The FileExplorer switch and navigation name are saved even when the
                        // feature is off. The folder values that follow are saved only while it is
                        // on.
                        useFxForDocuments.SaveValue();
                        fileExplorerDocumentsNavBarName.SaveValue();
                        if (UseFxForDocuments)
                        {
                            fileExplorerDocumentsDefaultFolder.SaveValue();

                            if (FxEntitySpecificFolders.HasChanged)
                            {
                                foreach (KeyValuePair<string, string> entityList in FxEntitySpecificFolders)
                                {
                                    // Folders set to DEFAULT_VALUE_STRING are not written. Their
                                    // keys were already deleted in the entity loop.
                                    if (entityList.Value != DEFAULT_VALUE_STRING)
                                    {
                                        AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("FxFolder" + entityList.Key, entityList.Value);
                                    }
                                }
                            }

                            if (FxBusinessUnitSpecificFolders.HasChanged)
                            {
                                // All stored business unit folders are deleted first. They are
                                // written again below only when separation by business unit is on.
                                IEnumerable<string> searchResults = AppContext.Instance.ORGANIZATIONSETTINGS.GetKeys("FxBuFolder*");
                                foreach (string s in searchResults)
                                {
                                    AppContext.Instance.ORGANIZATIONSETTINGS.DeleteValue(s);
                                }
                            }
                            // Refresh runs whenever FileExplorer storage is on, even when nothing
                            // was deleted.
                            AppContext.Instance.ORGANIZATIONSETTINGS.Refresh();

                            fxSeparateByBusinessUnit.SaveValue();
                            if (FxSeparateByBusinessUnit && FxBusinessUnitSpecificFolders.HasChanged)
                            {
                                foreach (KeyValuePair<Guid, string> entityList in FxBusinessUnitSpecificFolders)
                                {
                                    // Entries equal to DEFAULT_VALUE_STRING are skipped, so those
                                    // business units keep no key after the deletion.
                                    if (entityList.Value != DEFAULT_VALUE_STRING)
                                    {
                                        // The key uses the Guid as 32 upper-case hex digits
                                        // without hyphens, for example "FxBuFolder" followed by
                                        // "3F2504E04F8941D39A0C0305E82C3301".
                                        AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("FxBuFolder" + entityList.Key.ToString("N").ToUpper(), entityList.Value);
                                    }
                                }
                            }
                        }
                        // The summary display attributes are written whenever they changed,
                        // whatever the value of UseDocumentSummary. Their old keys were deleted in
                        // the entity loop.
                        useDocumentSummary.SaveValue();
                        if (DocumentSummaryDisplayAttribute.HasChanged)
                        {
                            foreach (KeyValuePair<string, string> element in DocumentSummaryDisplayAttribute)
                            {
                                if (element.Value != DEFAULT_VALUE_STRING)
                                {
                                    AppContext.Instance.ORGANIZATIONSETTINGS.SetValue("DocumentSummaryDisplayAttribute" + element.Key, element.Value);
                                }
                            }
                        }
                        useLineItemCount.SaveValue();
                        // The line item count and navigation item settings are XML documents. They
                        // are stored as their OuterXml text through the SaveValue overload that
                        // takes a value.
                        lineItemCountSettings.SaveValue(LineItemCountSettings.OuterXml);
                        navigationItemsSettings.SaveValue(NavigationItemsSettings.OuterXml);

                        UpdateProgressMethod("Save Settings");

                        CrmServiceSession ci = new CrmServiceSession(CrmServiceSession.DirectoryType.None, ServiceProviderFactory.Create());
                        // Credentials are stored only when user, password and domain are all
                        // given. Otherwise the previously stored values stay.
                        if (!String.IsNullOrEmpty(SpsUser) && !String.IsNullOrEmpty(SpsPassword) && !String.IsNullOrEmpty(SpsDomain))
                        {
                            spsUser.SaveValue();
                            spsDomain.SaveValue();
                            // The SharePoint password is encrypted with AppContext.Password.
                            spsPassword.SaveValue(PasswordEncryptor.Encrypt(SpsPassword, AppContext.Password));
                        }
                        // As with SharePoint, plugin credentials are written only when user,
                        // password and domain are all non-empty. Otherwise the stored values stay
                        // as they were.
                        if (!String.IsNullOrEmpty(PluginUser) && !String.IsNullOrEmpty(PluginPassword) && !String.IsNullOrEmpty(PluginDomain))
                        {
                            pluginUser.SaveValue();
                            // The plugin password uses the plugin namespace text as its key
                            // instead of AppContext.Password.
                            pluginPassword.SaveValue(PasswordEncryptor.Encrypt(PluginPassword, "ALVORIA.Plugins.NoSandbox.Common"));
                            pluginDomain.SaveValue();
                        }
                        ci.SetOnlyReflection(true);
                        usePlugin.SaveValue();
                        // Turning the plugin off removes its stored credentials, even if they were
                        // just written above.
                        if (!UsePlugin)
                        {
                            pluginUser.DeleteValue();
                            pluginPassword.DeleteValue();
                            pluginDomain.DeleteValue();
                        }
                        // openDocumentButtonName is written here a second time in this save, as is
                        // printInWordButtonName.
                        showOpenDocumentButton.SaveValue();
                        openDocumentButtonName.SaveValue();
                        useCrm4CompabilityAttributesAndEntities.SaveValue();

                        useDirectorySecurity.SaveValue();
                        if (UseDirectorySecurity)
                        {
                            // With directory security, the user and domain are encrypted as well
                            // as the password. Without it, all three are deleted.
                            directorySecurityUser.SaveValue(PasswordEncryptor.Encrypt(DirectorySecurityUser, AppContext.Password));
                            directorySecurityPassword.SaveValue(PasswordEncryptor.Encrypt(DirectorySecurityPassword, AppContext.Password));
                            directorySecurityDomain.SaveValue(PasswordEncryptor.Encrypt(DirectorySecurityDomain, AppContext.Password));
                        }
                        else
                        {
                            directorySecurityUser.DeleteValue();
                            directorySecurityPassword.DeleteValue();
                            directorySecurityDomain.DeleteValue();
                        }

                        if (SubFolderSettings.HasChanged)
                        {
                            // Each entry writes one key. Keys of entities dropped from the
                            // settings were already deleted in the entity loop, so only the
                            // current entries remain.
                            foreach (DocumentsCorePackServerConfig.Classes.EntitySubfolderSetting entitySubfolderSetting in SubFolderSettings)
                            {
                                // The subfolders are joined with ";" and the trailing separator is
                                // removed. For example, "Offers" and "Orders" become
                                // "Offers;Orders", and an empty list stores "".
                                string settingKey = "subfolder" + entitySubfolderSetting.EntityName;
                                string settingValue = String.Empty;
                                foreach (string subfolder in entitySubfolderSetting.SubfolderList)
                                {
                                    settingValue += subfolder + ";";
                                }
                                if (settingValue.EndsWith(";"))
                                {
                                    settingValue = settingValue.Substring(0, settingValue.Length - 1);
                                }
                                AppContext.Instance.ORGANIZATIONSETTINGS.SetValue(settingKey, settingValue);
                            }
                        }

                        UpdateProgressMethod("Restart Application Pool");
                        // The application pool is restarted after all settings are written, so the
                        // server reads the new values. This happens before folders are created.
                        AppPoolRestarter.Restart("DocumentsCorePackServer");

                        UpdateProgressMethod("Register Plugin");

                        // The plugin steps are rebuilt when the plugin setting or either entity
                        // list changed.
                        if (usePlugin.HasChanged || FileExplorerDocumentsEntities.HasChanged || SharePointDocumentsEntities.HasChanged)
                        {
                            // This also sets settingsChanked, because the plugin steps live in
                            // exportedSolution and reach the server only through the final import.
                            settingsChanked = true;
                            if (UsePlugin)
                            {
                                // All no-sandbox steps are cleared and then recreated, one Create
                                // step per selected entity. File-share entities take precedence
                                // over SharePoint entities.
                                exportedSolution.Customization.SDKMessageStepsNoSandBox.Clear();

                                List<String> pluginEntities = new List<String>();
                                if (UseFxForDocuments)
                                {
                                    // When both storages are on, only the FileExplorer entities
                                    // get plugin steps. When neither is on, pluginEntities stays
                                    // empty and all steps stay cleared.
                                    pluginEntities = FileExplorerDocumentsEntities;
                                }
                                else if (UseSpsForDocuments)
                                {
                                    pluginEntities = SharePointDocumentsEntities;
                                }
                                foreach (String entity in pluginEntities)
                                {
                                    // Each step is created through Entities[entity] with the
                                    // DirectoryCreatePlugin type name and the Create message. This
                                    // registers one step per selected entity.
                                    exportedSolution.Customization.Entities[entity].SDKMessageStepsNoSandBox.CreateOrRetrieveStep("ALVORIA.Plugins.NoSandbox.DirectoryCreatePlugin", "Create");
                                }
                            }
                            else
                            {
                                exportedSolution.Customization.SDKMessageStepsNoSandBox.Clear();
                            }
                        }

                        UpdateProgressMethod("Create Folders");
                        // File-share storage again takes precedence. One folder, or one SharePoint
                        // site, is created for every existing record of each selected entity.
                        if (CreateAllFolders)
                        {
                            // Folder creation runs whenever CreateAllFolders is set, whether or
                            // not anything related changed. It walks every existing record of each
                            // selected entity.
                            List<String> entities = new List<String>();
                            var managedConnection = AppContext.Instance.ManagedConnection;
                            // DirectoryInfo takes its connection by ref, and a property cannot be
                            // passed by ref in C#. So a local copy of
                            // AppContext.Instance.ManagedConnection is passed instead.
                            var dcDi = new ALVORIA.CrmDataProvider.DirectoryInfo(ref managedConnection);

                            if (UseFxForDocuments)
                            {
                                entities = FileExplorerDocumentsEntities;
                            }
                            else if (UseSpsForDocuments)
                            {
                                entities = SharePointDocumentsEntities;
                            }
                            // Entities are processed one after another, each with its own query,
                            // paging state and counters.
                            foreach (string entityName in entities)
                            {
                                var qe = new Microsoft.Xrm.Sdk.Query.QueryExpression(entityName);
                                // Only the primary id column is requested, because the folder
                                // calls need just the record id and the entity name.
                                qe.ColumnSet.AddColumn(AppContext.Instance.METADATA[entityName].PrimaryIdAttribute);
                                qe.PageInfo = new Microsoft.Xrm.Sdk.Query.PagingInfo();
                                // Records are fetched 250 per page, using the paging cookie for
                                // every page after the first.
                                qe.PageInfo.Count = 250;
                                qe.PageInfo.PageNumber = 1;
                                qe.PageInfo.PagingCookie = null;
                                // ReturnTotalRecordCount is set so that each page reports a total
                                // for the progress text.
                                qe.PageInfo.ReturnTotalRecordCount = true;

                                var retrieveMultiple = new Microsoft.Xrm.Sdk.Messages.RetrieveMultipleRequest();
                                retrieveMultiple.Query = qe;

                                // recordProcessed counts records across all pages of this entity
                                // and starts at zero for each entity. recordCountPerPage counts
                                // the pages seen after the processed count reached the reported
                                // total.
                                var recordProcessed = 0;
                                var recordCountPerPage = 0;

                                while (true)
                                {
                                    // Each pass fetches one page through CrmCommunicator.Execute,
                                    // and the response is cast to RetrieveMultipleResponse.
                                    var retrieved = (Microsoft.Xrm.Sdk.Messages.RetrieveMultipleResponse)AppContext.Instance.ManagedConnection.CrmCommunicator.Execute(retrieveMultiple);

                                    var recordCount = retrieved.EntityCollection.TotalRecordCount;
                                    string recordCountString = "";
                                    // When the total exceeds the count limit, the progress text
                                    // ends in "+". Once more records have been processed than the
                                    // reported total, the estimate grows page by page. For
                                    // example, a total of 5000 with a first full page of 250 shows
                                    // "5250+".
                                    if (retrieved.EntityCollection.TotalRecordCountLimitExceeded)
                                    {
                                        // Trace with a reported total of 5000 and 250 records per
                                        // page. Pages 1 to 20 show "5000+". On page 21, 5000
                                        // records have been processed, so the text is 5000 + 0 +
                                        // 250 = "5250+" and the counter becomes 1. Page 22 then
                                        // shows "5500+". A short last page adds only its own
                                        // count.
                                        if (recordProcessed >= recordCount)
                                        {
                                            recordCountString = ((recordCount + (recordCountPerPage * 250) + retrieved.EntityCollection.Entities.Count)).ToString() + "+";
                                            recordCountPerPage++;
                                        }
                                        else
                                        {
                                            recordCountString = recordCount.ToString() + "+";
                                        }
                                    }
                                    else
                                    {
                                        recordCountString = recordCount.ToString();
                                    }

                                    foreach (var entity in retrieved.EntityCollection.Entities)
                                    {
                                        recordProcessed++;
                                        // Example progress text: "Create Account folders
                                        // (1/5000+)", using the entity's localized display name.
                                        UpdateProgressMethod("Create " + AppContext.Instance.METADATA[entityName].DisplayName.UserLocalizedLabel.Label + " folders (" + recordProcessed + "/" + recordCountString + ")", false);
                                        if (UseFxForDocuments)
                                        {
                                            // An empty subfolder name creates the record's main
                                            // folder. The configured subfolders are created below
                                            // it.
                                            dcDi.CreateStandardSubDirectoryForEntity(entity.Id, entityName, "");
                                        }
                                        else if (UseSpsForDocuments)
                                        {
                                            if (SpsSaveMethod == Classes.Enums.SpsSaveMethod.Folders)
                                            {
                                                dcDi.CreateCrmDirectoryForEntity(entity.Id, entityName, "");
                                            }
                                            else if (SpsSaveMethod == Classes.Enums.SpsSaveMethod.Sites)
                                            {
                                                // With the Sites method, a site is created for each
                                                // record, and no subfolders are created.
                                                dcDi.CreateSharePointSite(entity.Id, entityName);
                                            }

                                        }

                                        // Subfolder settings are looked up by entity name for
                                        // every record, and null means no subfolders are
                                        // configured. Under FileExplorer, each subfolder is
                                        // created below the record's main folder. Under
                                        // SharePoint, only the Folders method creates them.
                                        Classes.EntitySubfolderSetting subfoldersForEntity = Classes.EntitySubfolderSetting.FindByEntityName(entityName, SubFolderSettings);
                                        if (subfoldersForEntity != null)
                                        {
                                            foreach (string subfolder in subfoldersForEntity.SubfolderList)
                                            {
                                                if (UseFxForDocuments)
                                                {
                                                    dcDi.CreateStandardSubDirectoryForEntity(entity.Id, entityName, subfolder);
                                                }
                                                else if (UseSpsForDocuments && SpsSaveMethod == Classes.Enums.SpsSaveMethod.Folders)
                                                {
                                                    dcDi.CreateCrmDirectoryForEntity(entity.Id, entityName, subfolder);
                                                }
                                            }
                                        }
                                    }

                                    // Check for more records, if it returns true.
                                    if (retrieved.EntityCollection.MoreRecords)
                                    {
                                        // Increment the page number to retrieve the next page.
                                        qe.PageInfo.PageNumber += 1;
                                        // Set the paging cookie to the paging cookie returned from current results.
                                        qe.PageInfo.PagingCookie = retrieved.EntityCollection.PagingCookie;
                                    }
                                    else
                                    {
                                        // If no more records in the result nodes, exit the loop.
                                        break;
                                    }
                                }
                            }
                        }
                        UpdateProgressMethod("Initiate Directory");
                        // Directory security runs whenever UseDirectorySecurity is on, whether or
                        // not it changed. When both storages are on, FileExplorer is the one
                        // handled.
                        if (UseDirectorySecurity)
                        {
                            if (UseFxForDocuments)
                            {
                                // With file-share storage, the folder security is applied under
                                // the directory security account, using new-credential logon. If
                                // impersonation fails, the save stops.
                                WindowsImpersonationContext impersonationContext = ImpersonationHelper.Impersonate(DirectorySecurityDomain, DirectorySecurityUser, DirectorySecurityPassword, LogonType.LOGON32_LOGON_NEW_CREDENTIALS, LogonProvider.LOGON32_PROVIDER_WINNT50);
                                // A null impersonation context reports "Impersonation failed" and
                                // returns. Nothing was impersonated, so there is nothing to undo.
                                if (impersonationContext == null) {
                                    if (SettingsNotSaved != null)
                                    {
                                        SettingsNotSaved(this, new ErrorEventArgs("Impersonation failed"));
                                    }
                                    return;
                                }

                                if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("CreateFXDirectory call initiate directory"); }
                                bool success = false;
                                try
                                {
                                    // An exception here is only logged, and then treated as a
                                    // failure through success staying false.
                                    success = DirectoryInitializer.InitiateDirectory(FileExplorerDocumentsDefaultFolder, DirectorySecurityDomain + "\\" + DirectorySecurityUser);
                                }
                                catch (Exception ex)
                                {
                                    if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("CreateFXDirectory initiate directory failed!!! " + ex.Message + Environment.NewLine + ex.StackTrace); }
                                }

                                // The default folder is handled first. If it fails, the
                                // impersonation is undone before returning, so the thread goes
                                // back to its own Windows identity.
                                if (!success)
                                {
                                    if (SettingsNotSaved != null)
                                    {
                                        SettingsNotSaved(this, new ErrorEventArgs("Was not able to apply security settings for " + FileExplorerDocumentsDefaultFolder));
                                    }
                                    impersonationContext.Undo();
                                    return;
                                }
                                // Security is applied to the business unit folders or to the
                                // entity folders, never to both. The first failure stops the save.
                                if (FxSeparateByBusinessUnit)
                                {
                                    UpdateProgressMethod("Initiate Directory");
                                    foreach (KeyValuePair<Guid, string> entitySetting in FxBusinessUnitSpecificFolders)
                                    {
                                        success = DirectoryInitializer.InitiateDirectory(entitySetting.Value, DirectorySecurityDomain + "\\" + DirectorySecurityUser);
                                        if (!success)
                                        {
                                            if (SettingsNotSaved != null)
                                            {
                                                SettingsNotSaved(this, new ErrorEventArgs("Was not able to apply security settings for " + entitySetting.Value));
                                            }
                                            impersonationContext.Undo();
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    UpdateProgressMethod("Initiate Directory");
                                    // Entity folders are initiated in the dictionary's order, all
                                    // under the same account. Every failure undoes the
                                    // impersonation before returning.
                                    foreach (KeyValuePair<string, string> entitySetting in FxEntitySpecificFolders)
                                    {
                                        success = DirectoryInitializer.InitiateDirectory(entitySetting.Value, DirectorySecurityDomain + "\\" + DirectorySecurityUser);
                                        if (!success)
                                        {
                                            if (SettingsNotSaved != null)
                                            {
                                                SettingsNotSaved(this, new ErrorEventArgs("Was not able to apply security settings for " + entitySetting.Value));
                                            }
                                            impersonationContext.Undo();
                                            return;
                                        }
                                    }
                                }
                                // Ends the impersonation once all folders are initiated.
                                if (impersonationContext != null)
                                {
                                    // On success, the impersonation ends here. Every failure path
                                    // before this point already undid it before returning.
                                    impersonationContext.Undo();
                                }
                            }
                            else if (UseSpsForDocuments)
                            {
                                // With SharePoint storage, the security is applied through the
                                // UploadFile web service, using the directory security
                                // credentials.
                                UploadFileSvc.UploadFile service = new UploadFileSvc.UploadFile();
                                service.Credentials = new System.Net.NetworkCredential(DirectorySecurityUser, DirectorySecurityPassword, DirectorySecurityDomain);

                                if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("CreateFXDirectory call initiate directory"); }
                                // creationResult starts as "false", which counts as failure unless
                                // a service answer replaces it.
                                String creationResult = "false";

                                String httpProtocol = "";
                                try
                                {
                                    if (SpsHttps)
                                    {
                                        try
                                        {
                                            string certificatePath = null;
                                            certificatePath = AppContext.CLIENT_CERTIFICATE_PATH;

                                            // A client certificate is attached only when the path
                                            // is non-empty. Any error while loading it is ignored,
                                            // and the call goes ahead without it.
                                            if (certificatePath.Length > 0)
                                            {
                                                System.Security.Cryptography.X509Certificates.X509Certificate cert = System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromCertFile(AppContext.CLIENT_CERTIFICATE_PATH);
                                                service.ClientCertificates.Add(cert);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            //certificate not needed when not forms based
                                        }

                                        // The protocol prefix is kept so the folder URLs built
                                        // below use the same scheme.
                                        httpProtocol = "https://" + SPSServerName;
                                        service.Url = httpProtocol + "/_vti_bin/UploadFile.asmx";

                                        if (ALVORIA.CrmDataProvider.ManagedConnection.Instance.InitParameters.UseWebProxy)
                                        {
                                            service.Proxy = new System.Net.WebProxy(service.Url);
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            httpProtocol = "http://" + SPSServerName;
                                            service.Url = httpProtocol + "/_vti_bin/UploadFile.asmx";
                                            if (ALVORIA.CrmDataProvider.ManagedConnection.Instance.InitParameters.UseWebProxy)
                                            {
                                                service.Proxy = new System.Net.WebProxy(service.Url);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // An error while setting the plain-HTTP address is
                                            // written to the console, and the method carries on to
                                            // the Initiate call.
                                            Console.WriteLine("IsUploadFileSvcAvailable exception: " + ex.Message);
                                        }
                                    }


                                    var url = "";

                                    var impersonationDomainstring = DirectorySecurityDomain;

                                    // Keeps the first dot segment of the domain. For example,
                                    // "corp.example" and "corp.example.com" become "corp".
                                    if (impersonationDomainstring.Contains("."))
                                    {
                                        impersonationDomainstring = impersonationDomainstring.Remove(impersonationDomainstring.IndexOf("."));
                                    }

                                    string auth = impersonationDomainstring + "\\" + DirectorySecurityUser;

                                    var doclib = "";
                                    var site = "";
                                    var folder = "";

                                    if (SpsSaveMethod == Classes.Enums.SpsSaveMethod.Folders)
                                    {
                                        doclib = SpsDocumentsDefaultList;
                                        site = SpsDocumentsDefaultSite;
                                        folder = SpsDocumentsDefaultFolder;

                                        url = "/" + site + "/" + doclib + "/" + folder;
                                        url = url.Replace("//", "/");

                                        url = httpProtocol + url;

                                        if (url[url.Length - 1] == '/')
                                        {
                                            url = url.Remove(url.Length - 1);
                                        }
                                    }
                                    else if (SpsSaveMethod == Classes.Enums.SpsSaveMethod.Sites)
                                    {

                                        url = "";
                                        site = SpsSitesRootSite; //reusing the variable doesn't hurt
                                        doclib = SpsSitesDocumentLibraryName; //reusing the variable doesn't hurt
                                        // For the Sites method, the URL is the root site and
                                        // library name without the protocol prefix. A single
                                        // trailing slash is removed.
                                        var siteUrl = site + "/" + doclib;
                                        // siteUrl always contains "/", so url is never empty when
                                        // its last character is read.
                                        url = siteUrl;
                                        if (url[url.Length - 1] == '/')
                                        {
                                            url = url.Remove(url.Length - 1);
                                        }
                                    }

                                    // The service answers with text. Only "true", in any letter
                                    // case, counts as success.
                                    creationResult = service.Initiate(url, auth);

                                }
                                catch (System.Exception ex)
                                {
                                    // Any exception from the address setup or the first Initiate
                                    // call reports its message and returns. SetAllUnchanged is
                                    // skipped, so the next save repeats these steps.
                                    if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("CreateFXDirectory initiate directory failed!!! " + ex.Message + Environment.NewLine + ex.StackTrace); }
                                    if (SettingsNotSaved != null) {
                                        SettingsNotSaved(this, new ErrorEventArgs("Initiate Directory failed: " + ex.Message)); 
                                    }
                                    return;
                                }
                                // Any answer other than "true" ends the save with a generic
                                // message that does not include the service's reply text.
                                if (creationResult.ToLower() != "true")
                                {
                                    if (SettingsNotSaved != null) {
                                        SettingsNotSaved(this, new ErrorEventArgs("Initiate Directory failed")); 
                                    }
                                    return;
                                }

                                // Entity-specific folders use the same URL rules as the default
                                // folder. Each one is initiated separately, and the first failure
                                // stops the save.
                                if (SpsSaveMethod == Classes.Enums.SpsSaveMethod.Folders)
                                {
                                    UpdateProgressMethod("Initiate Directory");
                                    // Entity-specific folders reuse httpProtocol and the same URL
                                    // rules. auth is recomputed for each entry, with the same
                                    // result each time.
                                    foreach (KeyValuePair<string, ListLocation> entitySetting in SpsFolderEntitySpecificFolders)
                                    {
                                        var url = "";

                                        var entityListEntitySpecificFolder = entitySetting.Value.Folder;
                                        var entityListEntitySpecificDocList = entitySetting.Value.List;
                                        var siteSitesEntitySpecificSite = entitySetting.Value.Site;

                                        url = "/" + siteSitesEntitySpecificSite + "/" + entityListEntitySpecificDocList + "/" + entityListEntitySpecificFolder;
                                        url = url.Replace("//", "/");

                                        url = httpProtocol + url;

                                        if (url[url.Length - 1] == '/')
                                        {
                                            url = url.Remove(url.Length - 1);
                                        }

                                        if (url != DEFAULT_VALUE_STRING)
                                        {

                                            var impersonationDomainstring = DirectorySecurityDomain;
                                            if (impersonationDomainstring.Contains("."))
                                            {
                                                impersonationDomainstring = impersonationDomainstring.Remove(impersonationDomainstring.IndexOf("."));
                                            }

                                            var auth = impersonationDomainstring + "\\" + DirectorySecurityUser;

                                            creationResult = service.Initiate(url, auth);

                                            if (creationResult.ToLower() != "true")
                                            {
                                                if (SettingsNotSaved != null) {
                                                    SettingsNotSaved(this, new ErrorEventArgs("Initiate Directory failed")); 
                                                }
                                                return;
                                            }
                                        }
                                    }
                                }
                                else if (SpsSaveMethod == Classes.Enums.SpsSaveMethod.Sites)
                                {
                                    UpdateProgressMethod("Initiate Directory");
                                    var impersonationDomainstring = DirectorySecurityDomain;
                                    if (impersonationDomainstring.Contains("."))
                                    {
                                        impersonationDomainstring = impersonationDomainstring.Remove(impersonationDomainstring.IndexOf("."));
                                    }

                                    var auth = impersonationDomainstring + "\\" + DirectorySecurityUser;
                                    // For Sites, only the entity-specific site configurations are
                                    // initiated here.
                                    if (SpsSitesEntitySpecificConfiguration.Count > 0)
                                    {
                                        var doclib = "";

                                        var site = "";

                                        // Each entity-specific site URL is SiteUrl and DoclibName
                                        // joined by "/". It has no protocol prefix and no
                                        // trailing-slash trimming, unlike the root site URL.
                                        foreach (KeyValuePair<string, Classes.EntitySpecificSiteConfigurationHelper> element in SpsSitesEntitySpecificConfiguration)
                                        {
                                            var url = "";
                                            doclib = element.Value.DoclibName;
                                            site = element.Value.SiteUrl;

                                            var siteUrl = site + "/" + doclib;

                                            url = siteUrl;

                                            creationResult = service.Initiate(url, auth);

                                            if (creationResult.ToLower() != "true")
                                            {
                                                if (SettingsNotSaved != null) {
                                                    SettingsNotSaved(this, new ErrorEventArgs("Initiate Directory failed")); 
                                                }
                                                return;
                                            }

                                        }
                                    }
                                }
                            }
                        }

                        UpdateProgressMethod("Disable CRM Mail Merge");
                        // The mail merge flag is saved on every run. The overwrite itself runs
                        // only when the flag is on and changed.
                        overwriteCrmMailMerge.SaveValue();
                        // The CRM mail merge is overwritten only when the option was switched on
                        // in this save.
                        if (OverwriteCrmMailMerge && overwriteCrmMailMerge.HasChanged)
                        {
                            CrmMailMergeOverwriter.Overwrite(AppContext.Instance.ManagedConnection);
                        }


                        //if something changed, import the solution
                        if (settingsChanked)
                        {
                            // With rebuilt print buttons, the all-entities solution is deleted
                            // before the import.
                            if (isManaged)
                            {
                                // When the print buttons were rebuilt, the all-entities solution
                                // is removed by its unique name before the import.
                                MsCrmLiveSolution.DeleteSolution("DocumentsCorePackServerConfigAllEntities", AppContext.Instance.ManagedConnection);
                            }
                            UpdateProgressMethod("Import Solution");
                            // ImportAsProtected(false) returns whether the import succeeded. On
                            // failure, ImportDetails is read to tell a failed import job apart
                            // from other outcomes.
                            bool success = exportedSolution.ImportAsProtected(false);

                            // A failed import throws only when the import job reports a failure.
                            // Otherwise the save continues to the end.
                            if (!success)
                            {
                                // If the job reports no failure, a false result does not stop the
                                // save. The save continues, but the configuration upload is
                                // skipped.
                                if (MsCrmExportedSolution.ImportJobFailed(exportedSolution.ImportDetails))
                                {
                                    FrmShowImport.ShowDialog(exportedSolution);
                                    throw new Exception("Unable to import the solution. Please check the log file for further information");
                                }
                            }
                            else 
                            {
                                // After a successful import, the stored configuration is uploaded
                                // with the path and version of the imported solution.
                                AppContext.Instance.ORGANIZATIONSETTINGS.UploadCrmBackedConfiguration(exportedSolution.ImportedFromPath, exportedSolution.Version);
                            }
                        }

                        if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("SettingsController.Save set all unchanged"); }
                        // Runs only after every step succeeded. An earlier return or exception
                        // keeps the change flags, so the next save repeats the same work.
                        SetAllUnchanged();

                        if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("SettingsController.Save settings saved"); }
                        if (SettingsSaved != null) {
                            // SettingsSaved is raised only after SetAllUnchanged, so listeners
                            // already see the change flags cleared.
                            SettingsSaved(this, new EventArgs()); 
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from any step are reported through SettingsNotSaved. The settings
                        // already written stay stored.
                        if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("SettingsController.Save settings not saved " + ex.Message + ex.StackTrace); }
                        if (SettingsNotSaved != null) {
                            // Only ex.Message is passed to listeners. The stack trace goes only to
                            // the debug log.
                            SettingsNotSaved(this, new ErrorEventArgs(ex.Message)); 
                        } 
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception that reaches this outer handler is shown in a Windows Forms message
                // box with its message and stack trace, under the title "Error saving settings!".
                // No result event is raised for it.
                System.Windows.Forms.MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace, "Error saving settings!");
                if (DebugFlags.IsDebugMode()) { ManagedConnection.Instance.DebugMsg("SettingsController.Save ERROR " + ex.Message + ex.StackTrace); }
            }
        }
    }
}
