/*
 * Brings a configuration controller's state into line with what is stored in the CRM organization
 * and in its settings store, installing what is needed along the way. Load runs a fixed sequence:
 * it imports the core solution, imports a second solution when no configuration solution is found,
 * reads metadata and writes default values, exports the configuration solution, reads the global
 * settings, then walks every customizable entity to fill per-entity collections from keyed
 * settings and from that solution's ribbon and navigation data. Progress text goes out through
 * UpdateProgressMethod, and connection messages are forwarded there while Load runs. Frse lazily
 * builds and caches one ribbon resource editor form, seeded from the button-name settings that
 * Load reads.
 */
namespace DocumentsCorePackServerConfig.Controller {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ALVORIA.CrmDataProvider;
    using ALVORIA.CrmDataProvider.Crm5;
    using ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses;
    using ALVORIA.CrmDataProvider.Forms;
    using System.IO;
    using Microsoft.Xrm.Sdk.Query;
    using ALVORIA.CrmDataProvider.Crm5.Solutions;
    using DocumentsCorePackServerConfig.Classes;
    using DocumentsCorePackServerConfig.Classes.Enums;
    using System.Xml;
    using Microsoft.Xrm.Sdk.Metadata;
    using AppContext = DocumentsCorePackServerConfig.AppContext;
    using PasswordEncryptor = ALVORIA.Plugins.NoSandbox.Common.LicenseCryptography;

    public partial class SettingsController {
        /// <summary>
        /// Loads every stored setting, installs the required solutions and templates, and fills the
        /// per-entity collections. The whole run holds lockObject, so two loads never interleave.
        /// Any exception is turned into a SettingsNotLoaded error, so SettingsLoaded is raised only
        /// when every step succeeded.
        /// </summary>
        public void Load() {
			// Everything inside the lock runs under one try, so a failure in any step stops the
			// remaining steps and ends in the catch below.
			lock (lockObject) {
				try {
                    if (DebugFlags.EnableDebugging()) {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("SettingsController.Load");
                    }

                    this.UpdateProgressMethod("Initialize Connection");
                    // The handler is attached to a static event, so messages raised by any
                    // connection during this run reach the progress display; the finally block
                    // detaches it again.
                    ALVORIA.CrmDataProvider.ManagedConnection.OnRaiseMessage += new ALVORIA.CrmDataProvider.ManagedConnection.MessageEvent(this.ManagedConnection_OnRaiseMessage);
                    var connection = AppContext.Instance.ManagedConnection;
                    if (DebugFlags.EnableDebugging()) {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("SettingsController.Load verify solutions");
                    }

                    this.UpdateProgressMethod("Verifying installation status");

                    // The core solution is imported with plugins activated, targeting
                    // RequiredSolutionVersion; a false result throws, which ends the load through
                    // the catch.
                    var dcpSolution = new SolutionImportOptions();
                    dcpSolution.SetActivatePlugins(true);
                    dcpSolution.SetSolutionVersion(RequiredSolutionVersion);
                    dcpSolution.SetSolutionFile("essentials\\DocumentsCorePackServerCore.zip");
                    var solutionImportSuccesful = SolutionInstaller.Instance.LoadSolutionFromResource(dcpSolution, false, AppContext.Instance.ManagedConnection);
                    if (!solutionImportSuccesful) {
                        throw new Exception("Unable to import solution: core");
                    }

                    // The query asks only for solutions whose unique name matches the
                    // configuration solution, returning just the name and version columns.
                    var query = new QueryExpression {
                        ColumnSet = new ColumnSet(new string[] { "uniquename", "version" }),
                        EntityName = "solution"
                    };
                    query.Criteria.AddCondition("uniquename", ConditionOperator.Equal, new object[] { "DocumentsCorePackServerConfig" });
                    var solutions = AppContext.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(query);

                    if (DebugFlags.EnableDebugging()) {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("solution retrieved: " + solutions.Entities.Count);
                    }

                    var import = false;
                    // Only the count matters: when no matching solution exists, the all-entities
                    // solution is imported below; when one or more exist, that import is skipped.
                    if (solutions.Entities.Count == 0) {
                        if (DebugFlags.EnableDebugging()) {
                            ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("config solution does not exist. import allentities solution");
                        }

                        import = true;
                    }

                    if (import) {
                        // A fresh options object is built rather than reusing the core one, so the
                        // file and version set for the core import do not carry over.
                        dcpSolution = new SolutionImportOptions();
                        dcpSolution.SetActivatePlugins(true);
                        dcpSolution.SetSolutionVersion(new Version("2013.2"));
                        dcpSolution.SetSolutionFile("essentials\\DocumentsCorePackServerConfigAllEntities.zip");
                        solutionImportSuccesful = SolutionInstaller.Instance.LoadSolutionFromResource(dcpSolution, false, AppContext.Instance.ManagedConnection);
                        if (!solutionImportSuccesful) {
                            throw new Exception("Unable to import solution: all entities");
                        }
                    }

                    if (DebugFlags.EnableDebugging()) {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("SettingsController.Load read metadata");
                    }

                    this.UpdateProgressMethod("Read Metadata");
					var metadataLoaded = AppContext.Instance.MetadataLoaded;
					if (DebugFlags.EnableDebugging()) {
						ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("SettingsController.Load insert default values");
					}

					this.UpdateProgressMethod("Insert Default Values");
					// Default values go into the settings store before anything below reads from
					// it.
					Instance.InsertDefaultValues(AppContext.Instance.Dalc, AppContext.Instance.InstallationDirectory);

                    if (DebugFlags.EnableDebugging()) {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("SettingsController.Load read solution");
                    }

                    this.UpdateProgressMethod("Export Solution");
					// The exported solution may be null, so trailing entities are removed, and the
					// entity loop below reads its ribbons and navigation, only when it exists.
					this.exportedSolution = ConfigSolution.GetConfigSolution(AppContext.Instance.ManagedConnection);
					if (this.exportedSolution != null) {
						this.exportedSolution.RemoveTrailingEntities(AppContext.Instance.MetadataLoaded);
					}

                    if (DebugFlags.EnableDebugging()) {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("SettingsController.Load read settings");
                    }

					this.UpdateProgressMethod("Read Settings");
					// Each setting is read with a fallback passed as the argument; most flags fall
					// back to false and most strings to empty, with exceptions such as language,
					// data source type and the button and navigation names.
					this.useSplitButtons.Value = this.useSplitButtons.ReadBoolValue(false);
					this.useFlyoutButtons.Value = this.useFlyoutButtons.ReadBoolValue(false);
					this.language.Value = this.language.ReadStringValue("en");
					this.debug.Value = this.ReadDebugMode();
					this.overwriteCrmMailMerge.Value = this.overwriteCrmMailMerge.ReadBoolValue(false);
					this.dataSourceType.Value = this.dataSourceType.ReadStringValue("user-dependent");
					this.spsServerName.Value = this.spsServerName.ReadStringValue("");
					this.spsHttps.Value = this.spsHttps.ReadBoolValue(false);
                    this.spsServerCertificate.Value = this.spsServerCertificate.ReadStringValue("");
					this.useFxForDocuments.Value = this.useFxForDocuments.ReadBoolValue(false);
					this.saveTemplatesLocally.Value = this.saveTemplatesLocally.ReadBoolValue(false);
                    namesToCut.Value = namesToCut.ReadStringValue("");
                    replaceSpecialChars.Value = replaceSpecialChars.ReadStringValue("");
                    spsNewFolderForEachRowDefault.Value = spsNewFolderForEachRowDefault.ReadBoolValue(false);
					this.fileExplorerDocumentsDefaultFolder.Value = this.fileExplorerDocumentsDefaultFolder.ReadStringValue("");
					this.spsDocumentsDefaultFolder.Value = this.spsDocumentsDefaultFolder.ReadStringValue("");
					this.spsDocumentsDefaultListId.Value = this.spsDocumentsDefaultListId.ReadStringValue("");
					this.spsDocumentsDefaultList.Value = this.spsDocumentsDefaultList.ReadStringValue("");
					this.spsDocumentsDefaultSite.Value = this.spsDocumentsDefaultSite.ReadStringValue("");
					this.spsDocumentsDefaultListInternalName.Value = this.spsDocumentsDefaultListInternalName.ReadStringValue("");
					this.spsSitesRootSite.Value = this.spsSitesRootSite.ReadStringValue("");
					this.spsSitesRootTemplate.Value = this.spsSitesRootTemplate.ReadStringValue("");
					this.spsSitesDocLibName.Value = this.spsSitesDocLibName.ReadStringValue("");
					this.fxSeparateByBusinessUnit.Value = this.fxSeparateByBusinessUnit.ReadBoolValue(false);
					this.spsCustomAspxFile.Value = this.spsCustomAspxFile.ReadStringValue("");
					this.fileExplorerDocumentsNavBarName.Value = this.fileExplorerDocumentsNavBarName.ReadStringValue("FileExplorer Documents");
					this.sharePointDocumentsNavBarName.Value = this.sharePointDocumentsNavBarName.ReadStringValue("SharePoint Documents");
					this.useCustomSpsAspxSite.Value = this.useCustomSpsAspxSite.ReadBoolValue(false);
					this.useSpsForDocuments.Value = this.useSpsForDocuments.ReadBoolValue(false);
					// Unique permissions fall back to true, unlike most other flags read here.
					this.useUniquePermissions.Value = this.useUniquePermissions.ReadBoolValue(true);
					this.useDocumentSummary.Value = this.useDocumentSummary.ReadBoolValue(false);
					this.useLineItemCount.Value = this.useLineItemCount.ReadBoolValue(false);
					this.usePlugin.Value = this.usePlugin.ReadBoolValue(false);
					this.useDirectorySecurity.Value = this.useDirectorySecurity.ReadBoolValue(false);
					this.printInWordButtonName.Value = this.printInWordButtonName.ReadStringValue("Create Document");
					this.showOpenDocumentButton.Value = this.showOpenDocumentButton.ReadBoolValue(true);
					this.openDocumentButtonName.Value = this.openDocumentButtonName.ReadStringValue("Open Document");
					this.useCrm4CompabilityAttributesAndEntities.Value = this.useCrm4CompabilityAttributesAndEntities.ReadBoolValue(false);
					this.useSilverLightTemplateViewer.Value = this.useSilverLightTemplateViewer.ReadBoolValue(false);
                    pluginUser.Value = pluginUser.ReadStringValue("");
                    pluginPassword.Value = pluginPassword.ReadStringValue("");
                    // The stored plugin password is decrypted only when something is stored, so an
                    // empty value stays empty instead of being passed to Decrypt.
                    if (!string.IsNullOrEmpty(pluginPassword.Value)) {
                        pluginPassword.Value = PasswordEncryptor.Decrypt(pluginPassword.Value, "ALVORIA.Plugins.NoSandbox.Common");
                    }
                    pluginDomain.Value = pluginDomain.ReadStringValue("");
					// A new empty document is set first, so when nothing is stored the setting
					// still holds an empty XmlDocument; stored text that is not well-formed XML
					// makes LoadXml throw and fails the whole load.
					this.lineItemCountSettings.Value = new XmlDocument();
					var lineItemsConfiguration = this.lineItemCountSettings.ReadStringValue("", true);
					if (!string.IsNullOrEmpty(lineItemsConfiguration)) {
						this.lineItemCountSettings.Value.LoadXml(lineItemsConfiguration);
					}

                    // Same pattern as the line item settings: an empty document when nothing is
                    // stored, parsed XML otherwise.
                    this.navigationItemsSettings.Value = new XmlDocument();
                    var navigationItemsConfiguration = this.navigationItemsSettings.ReadStringValue("", true);
                    if (!string.IsNullOrEmpty(navigationItemsConfiguration)) {
                        this.navigationItemsSettings.Value.LoadXml(navigationItemsConfiguration);
                    }

					// The flag is nullable; the directory security user, domain and password are
					// read and decrypted only when it holds true, and stay untouched when it is
					// false or unset.
					if (this.useDirectorySecurity.Value.HasValue) {
                        if (this.useDirectorySecurity.Value.Value) {
                            this.directorySecurityUser.Value = PasswordEncryptor.Decrypt(AppContext.Instance.Dalc.GetValue("DirSecUser", "", false, false), AppContext.Password);
                            this.directorySecurityDomain.Value = PasswordEncryptor.Decrypt(AppContext.Instance.Dalc.GetValue("DirSecDomain", "", false, false), AppContext.Password);
                            this.directorySecurityPassword.Value = PasswordEncryptor.Decrypt(AppContext.Instance.Dalc.GetValue("DirSecPassword", "", false, false), AppContext.Password);
                        }
                    }

                    // The save method is assigned only when a string is stored; parsing ignores
                    // case, so "Foo" and "foo" map to the same enum member.
                    var spsSave = this.spsSaveMethod.ReadStringValue("");
					var method = SpsSaveMethod.Undefined;
					if (!string.IsNullOrEmpty(spsSave)) {
						Enum.TryParse(spsSave, true, out method);
						this.spsSaveMethod.Value = method;
					}

					// The stored list is comma separated and empty pieces are dropped, so
					// "account,,contact," adds just "account" and "contact".
					var additional = AppContext.Instance.Dalc.GetValue("AdditionalEntities", "", false, false);
					if (!string.IsNullOrEmpty(additional)) {
						var entities = additional.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
						this.additionalEntities.AddRange(entities);
					}

					var dontShow = AppContext.Instance.Dalc.GetValue("EntitiesDontShow", "", false, false);
					if (!string.IsNullOrEmpty(dontShow)) {
						var entities = dontShow.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
						this.entitiesDontShow.AddRange(entities);
					}

                    if (DebugFlags.EnableDebugging()) {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("SettingsController.Load entityloop");
                    }

					// Every per-entity setting below is looked up by a fixed prefix joined to the
					// entity's logical name, for example "FxFolder" plus "account" gives the key
					// "FxFolderaccount".
					foreach (EntityMetadata entity in AppContext.Instance.MetadataLoaded.CustomizeableEntities) {
						var spsNewFolderForEach = AppContext.Instance.Dalc.GetValue("SPSnewFolderForEachRow" + entity.LogicalName, "", false, false);

						// The match is exact and case sensitive: "true" and "false" pick the
						// selected and not-selected lists, an empty string picks the default list,
						// and any other text, such as "True", puts the entity in none of the
						// three.
						switch (spsNewFolderForEach) {
							case "false":
								this.SpsNewFolderForEntitiesNotSelected.Add(entity.LogicalName);
								break;
							case "true":
								this.SpsNewFolderForEntitiesSelected.Add(entity.LogicalName);
								break;
							case "":
								this.SpsNewFolderForEntitiesDefault.Add(entity.LogicalName);
								break;
						}

						var spsFolder = AppContext.Instance.Dalc.GetValue("SPSFolder" + entity.LogicalName, "", false, false);
						var spsList = AppContext.Instance.Dalc.GetValue("SPSList" + entity.LogicalName, "", false, false);
						var spsListId = AppContext.Instance.Dalc.GetValue("SPSListID" + entity.LogicalName, "", false, false);
						var spsSite = AppContext.Instance.Dalc.GetValue("SPSSite" + entity.LogicalName, "", false, false);
						var spsListInternalName = AppContext.Instance.Dalc.GetValue("SPSListInternalName" + entity.LogicalName, "", false, false);
						// A list location is recorded only when a list ID is stored; site, folder,
						// list and internal name are taken as they are and may be empty.
						if (!string.IsNullOrEmpty(spsListId)) {
							this.SpsFolderEntitySpecificFolders.Add(entity.LogicalName, new ListLocation(spsSite, spsFolder, spsList, spsListId, spsListInternalName));
						}

                        var SPSSitesSite = AppContext.Instance.Dalc.GetValue("SPSSitesEntitySpecificSiteUrl" + entity.LogicalName, "", false, false);
                        var SPSSitesTemplate = AppContext.Instance.Dalc.GetValue("SPSSitesEntitySpecificTemplate" + entity.LogicalName, "", false, false);
                        var SPSSitesTemplateInternalName = AppContext.Instance.Dalc.GetValue("SPSSitesEntitySpecificTemplateInternalName" + entity.LogicalName, "", false, false);
                        var SPSSitesDocLibName = AppContext.Instance.Dalc.GetValue("SPSSitesEntitySpecificDocLibName" + entity.LogicalName, "", false, false);

                        // Entity-specific site configuration is recorded only when a site URL
                        // exists; the template, internal name and library name may be empty.
                        if (!string.IsNullOrEmpty(SPSSitesSite))
                        {
                            this.SpsSitesEntitySpecificConfiguration.Add(entity.LogicalName, new EntitySpecificSiteConfigurationHelper(SPSSitesSite, SPSSitesTemplateInternalName, SPSSitesTemplate, SPSSitesDocLibName));
                        }

                        var spsSitesRelation = AppContext.Instance.Dalc.GetValue("SPSSitesRelation" + entity.LogicalName, "", false, false);
                        if (!string.IsNullOrEmpty(spsSitesRelation)) {
                            this.SpsSitesRelations.Add(entity.LogicalName, spsSitesRelation);
                        }

                        var spsSiteName = AppContext.Instance.Dalc.GetValue("SPSSitesEntitySiteName" + entity.LogicalName, "", false, false);
                        if (!string.IsNullOrEmpty(spsSiteName))
                        {
                            this.SpsSitesEntityName.Add(entity.LogicalName, spsSiteName);
                        }

						// The folder, display attribute and document summary attribute are
						// compared with string.Empty; each is added only when something was stored
						// for this entity.
						var fxFolder = AppContext.Instance.Dalc.GetValue("FxFolder" + entity.LogicalName, "", false, false);
						if (fxFolder != string.Empty) {
							this.FxEntitySpecificFolders.Add(entity.LogicalName, fxFolder);
						}

						var displayAttribute = AppContext.Instance.Dalc.GetValue("FolderDisplayAttribute" + entity.LogicalName, "", false, false);
						if (displayAttribute != string.Empty) {
							this.FolderDisplayAttribute.Add(entity.LogicalName, displayAttribute);
						}

						var docSumDisplayAttribute = AppContext.Instance.Dalc.GetValue("DocumentSummaryDisplayAttribute" + entity.LogicalName, "", false, false);
						if (docSumDisplayAttribute != string.Empty) {
							this.DocumentSummaryDisplayAttribute.Add(entity.LogicalName, docSumDisplayAttribute);
						}

                        var subfolders = AppContext.Instance.Dalc.GetValue("subfolder" + entity.LogicalName, "", false, false);
						if (!string.IsNullOrEmpty(subfolders)) {
							// Subfolders are stored as one string split on either ";" or "|" with
							// empty parts dropped, so "Invoices;Orders||Archive" yields Invoices,
							// Orders and Archive.
							var subfoldersSplit = subfolders.Split(new string[] { ";", "|" }, StringSplitOptions.RemoveEmptyEntries);
							this.SubFolderSettings.Add(new EntitySubfolderSetting(entity.LogicalName, new List<string>(subfoldersSplit)));
						}

						var docSum = AppContext.Instance.Dalc.GetValue("DocumentSummary" + entity.LogicalName, "", false, false);
						// Each stored document summary is parsed into its own XmlDocument keyed by
						// entity; malformed XML throws here and ends the load.
						if (!string.IsNullOrEmpty(docSum)) {
							var xmlDocument = new XmlDocument();
							xmlDocument.LoadXml(docSum);
							this.DocumentSummarySettings.Add(entity.LogicalName, xmlDocument);
						}

                        if (DebugFlags.EnableDebugging())
                        {
                            ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("SettingsController.Load process solution");
                        }

                        CustomActionGroupGrid gridGroup = null;
                        CustomActionGroupForm formGroup = null;

						// Ribbon groups are read only when the exported solution exists and
						// contains this entity; otherwise both groups stay null and the button
						// checks below find nothing.
						if (this.exportedSolution != null && this.exportedSolution.Customization.Entities.Contains(entity.LogicalName)) {
                            gridGroup = this.exportedSolution.Customization.Entities[entity.LogicalName].Grid.RetrieveGroup();
                            formGroup = this.exportedSolution.Customization.Entities[entity.LogicalName].Form.RetrieveGroup();
                        }
						
                        Button gridButton = null;
                        if (gridGroup != null) {
                            gridButton = gridGroup.RetrieveButton(PRINTINWORDBUTTONGRIDID + entity.LogicalName);
                        }
						
                        Button formButton = null;
                        if (formGroup != null) {
                            formButton = formGroup.RetrieveButton(PRINTINWORDBUTTONFORMID + entity.LogicalName);
                        }

						// An entity counts as having the create-document button only when the
						// button is found in both the grid and the form group; one of the two
						// alone is not enough.
						if (formButton != null && gridButton != null) {
							this.PrintInWordButtonEntities.Add(entity.LogicalName);
						}

                        // The collection is marked unchanged after each entity, so entries added
                        // while loading are not treated as pending edits.
                        this.PrintInWordButtonEntities.SetUnchanged();
                        if (gridGroup != null) {
                            // Custom buttons share an id prefix of PRINTINWORDBUTTONGRIDID, the
                            // entity name and ".custom."; stripping that prefix leaves the name,
                            // so a button with that prefix followed by "invoice" is stored with
                            // the name "invoice".
                            var buttons = gridGroup.RetrieveButtons(PRINTINWORDBUTTONGRIDID + entity.LogicalName + ".custom.");
                            foreach (var button in buttons) {
                                var name = button.Id.Replace(PRINTINWORDBUTTONGRIDID + entity.LogicalName + ".custom.", "");
                                var tooltip = string.Empty;
                                // When a button has several labels the loop overwrites the tooltip
                                // each time, so the last label's value is kept; with no labels the
                                // tooltip stays empty.
                                if (button.Labels.Count > 0) {
                                    foreach (var label in button.Labels) {
                                        tooltip = label.Value;
                                    }
                                }

                                this.AdvancedButtonSettings.Add(new KeyValuePair<string, AdvancedButtonSettings2>(entity.LogicalName, new AdvancedButtonSettings2(tooltip, button.Command.Library, button.Command.JavaScriptFunction, name)));
                            }
                        }

						// Navigation is handled only for entities present in the exported
						// solution, and the nav bar links are checked only when HasNavBar reports
						// one.
						if (this.exportedSolution != null && this.exportedSolution.Customization.Entities.Contains(entity.LogicalName)) {
							this.exportedSolution.Customization.Entities[entity.LogicalName].DeleteNavigation(true);
							if (this.exportedSolution.Customization.Entities[entity.LogicalName].HasNavBar()) {
								// Finding the file explorer link marks the entity for file
								// explorer documents; the SharePoint link is checked separately,
								// so an entity can land in both lists.
								NavBarItem item = this.exportedSolution.Customization.Entities[entity.LogicalName].NavBar.RetrieveProductLink(FXDOCUMENTSNAVBARITEMNAME);
								if (item != null) {
									this.FileExplorerDocumentsEntities.Add(entity.LogicalName);
								}

								item = this.exportedSolution.Customization.Entities[entity.LogicalName].NavBar.RetrieveProductLink(SPSDOCUMENTSNAVBARITEMNAME);
								if (item != null) {
									this.SharePointDocumentsEntities.Add(entity.LogicalName);
								}
							}
						}
					}

					// Each key is lowercased and the prefix removed, and the rest must parse as a
					// GUID; a key such as "FxBuFolderX" makes the Guid constructor throw and ends
					// the load, while a key with an empty folder is skipped.
					foreach (string key in AppContext.Instance.Dalc.GetKeys("FxBuFolder*")) {
						Guid id = new Guid(key.ToLower().Replace("fxbufolder", ""));
						string folder = AppContext.Instance.Dalc.GetValue(key, "", false, false);
						if (!string.IsNullOrEmpty(folder)) {
							this.FxBusinessUnitSpecificFolders.Add(id, folder);
						}
					}

					this.spsUser.Value = this.spsUser.ReadStringValue("");
					this.spsPassword.Value = this.spsPassword.ReadStringValue("");
					// As with the plugin password, decryption runs only when a value is stored.
					if (!string.IsNullOrEmpty(this.spsPassword.Value)) {
						this.spsPassword.Value = PasswordEncryptor.Decrypt(this.spsPassword.Value, AppContext.Password);
					}

					this.spsDomain.Value = this.spsDomain.ReadStringValue("");
					// This flag is reset to false on each load, no matter what was stored.
					this.createAllFolders.Value = false;
					// The open document button is switched off when neither file explorer nor
					// SharePoint is used for documents, overriding the value read earlier.
					if (!this.UseFxForDocuments && !this.UseSpsForDocuments) {
						this.showOpenDocumentButton.Value = false;
					}

					// Basic templates are imported only when none are installed yet; the argument
					// quotes the Templates folder under the installation directory, so paths
					// containing spaces stay one value.
					if (!this.TemplatesAlreadyInstalled()) {
						this.UpdateProgressMethod("Import Basic Templates");
						if (DebugFlags.EnableDebugging()) {
							ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("SettingsController.Load import templates");
						}
						this.ImportTemplates("folder \"" + Path.Combine(AppContext.Instance.InstallationDirectory, "Templates") + "\"");
					}

					// All values are marked unchanged after every read and import, so the loaded
					// state is the baseline against which later edits are measured, and
					// SettingsLoaded fires only after that.
					this.SetAllUnchanged();
					if (this.SettingsLoaded != null) {
						this.SettingsLoaded(this, new EventArgs());
					}
				} catch (Exception exception) {
                    if (DebugFlags.EnableDebugging()) {
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("Error loading settings: " + exception.Message + "/" + exception.StackTrace);
                    }
						
					// Only the exception message reaches subscribers; the stack trace is written
					// to the debug log just when debugging is enabled.
					if (this.SettingsNotLoaded != null) {
						this.SettingsNotLoaded(this, new ErrorEventArgs(exception.Message));
					}
				} finally {
					// Detaching with a new delegate for the same instance method removes the one
					// added at the start, because delegates with equal target and method compare
					// equal; this runs on success and on failure alike.
					ALVORIA.CrmDataProvider.ManagedConnection.OnRaiseMessage -= new ALVORIA.CrmDataProvider.ManagedConnection.MessageEvent(this.ManagedConnection_OnRaiseMessage);
				}
			}
		}
		
		/// <summary>In case of initializing Crm, messages are sent instead of repaints</summary>
		/// <param name="inMessage">the info message</param>
		private void ManagedConnection_OnRaiseMessage(string inMessage) {
			// Connection messages are shown through the same progress method as the step names
			// Load sets.
			this.UpdateProgressMethod(inMessage);
		}
		
		/// <summary>gets the Form for editing a ribbon control</summary>
		public FrmRibbonRessourceEditor Frse {
			// The form is created once and cached; the four button ids are registered only when
			// the new form reports no id, using the open and create button names current at first
			// access, so later changes to those names do not reach an already built form.
			get {
				if (this.frse == null) {
					this.frse = new FrmRibbonRessourceEditor();
					if (!frse.HasId()) {
						// Each registration pairs a display caption with the configured button
						// name and a wildcard id pattern; the three create-document entries cover
						// form, grid and subgrid and share one name.
						this.frse.AddButtonId("Open Document - Form", this.openDocumentButtonName.Value, "belmetix.dcp.form.opendocument.*");
						this.frse.AddButtonId("Create Document - Form", this.printInWordButtonName.Value, "belmetix.dcp.form.printinword.*");
						this.frse.AddButtonId("Create Document - Grid", this.printInWordButtonName.Value, "belmetix.dcp.grid.printinword.*");
						this.frse.AddButtonId("Create Document - SubGrid", this.printInWordButtonName.Value, "belmetix.dcp.subgrid.printinword.*");
					}
				}

				return this.frse;
			}
		}
	}
}
