/*
 * Implements the settings form's entity and SharePoint handlers: buttons open modal pickers, and
 * the pickers' results go into the shared SettingsController.Instance singleton. Each picker
 * handler copies the current list into the dialog and replaces the stored list only on OK, so
 * Cancel leaves the settings untouched. SaveAllSettings collects the tree-based settings, confirms
 * with the user and runs SettingsController.Instance.Save on a separate thread while the form
 * stays locked. Two probes check the SharePoint UploadFile.asmx service over http or https, and
 * the https probes need a client certificate file. LoadEntityTree and RestoreLineItemCountTree
 * build an entity/relationship tree from organization metadata and then re-check nodes from stored
 * XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.Controller;
using Microsoft.Xrm.Sdk.Metadata;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;

namespace DocumentsCorePackServerConfig.Forms
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Gathers the Print-in-Word and line-item tree state into the settings first, so
		/// HasChanged below also sees changes made in those trees.
		/// </summary>
		private void SaveAllSettings()
		{
			ManagedConnection.Instance.DebugMsg("saveallmethod start");
			this.SavePrintInWordEntities();
			this.SaveLineItemCountTree();
			ManagedConnection.Instance.DebugMsg("after process piw entities");
			// In server mode the document-related lists and flags are emptied and the plugin is
			// unregistered before the change check, and this happens even if the user then cancels
			// the save.
			if (AppContext.BooIsServer)
			{
				SettingsController.Instance.PrintInWordButtonEntities.Clear();
				SettingsController.Instance.FileExplorerDocumentsEntities.Clear();
				SettingsController.Instance.SharePointDocumentsEntities.Clear();
				SettingsController.Instance.DocumentSummarySettings.Clear();
				SettingsController.Instance.UseDirectorySecurity = false;
				SettingsController.Instance.UseSpsForDocuments = false;
				SettingsController.Instance.UseFxForDocuments = false;
				SettingsController.Instance.ShowOpenDocumentButton = false;
				SettingsController.Instance.UnregisterPlugin();
			}
			ManagedConnection.Instance.DebugMsg("check settingscontroller changed");
			// With no pending change the form just closes; otherwise the user confirms and the
			// save runs in the background.
			if (SettingsController.Instance.HasChanged)
			{
				string str = "Are you sure you want to save all settings now? Depending on the selected configuration and server performance it could take up to an hour to complete. Also the CRM server will respond very slowly during the save process. It is strongly recommended to save the configuration outside the business hours." + Environment.NewLine;
				str = str + Environment.NewLine + Environment.NewLine;
				str = str + " - Press \"OK\" to continue saving - IMPORTANT: DO NOT KILL the process when it freezes. This could cause inconsistent data in CRM. You have to wait until the configuration is finished" + Environment.NewLine;
				str += " - Press \"Cancel\" to save a later time";
				if (MessageBox.Show(this, str, "DocumentsCorePack Server for MS CRM 2013", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.Cancel)
				{
					return;
				}
				// The mail merge question is asked only on a non-server installation whose
				// checkbox is still unchecked; answering Yes checks it before the save starts.
				if (!this.disableMailMergeCheckBox.Checked && !AppContext.BooIsServer)
				{
					this.disableMailMergeCheckBox.Checked = MessageBox.Show(this, "Would you like to disable the default\nMicrosoft Dynamics CRM Mail Merge functionality?", "Configuration Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
				}
				// Tab strip, buttons and the window's control box are disabled so no setting can
				// change while the save thread reads them; none of them is re-enabled in this
				// method.
				this.progressBar.Value = 0;
				this.progressBar.Step = 5;
				this.progressBar.Visible = true;
				this.savingLabel.Visible = true;
				this.tabStrip.Enabled = false;
				this.saveButton.Enabled = false;
				this.cancelButton.Enabled = false;
				base.ControlBox = false;
				ManagedConnection.Instance.DebugMsg("start saving thread");
				// Save runs on a new thread, so this method returns at once while the save goes
				// on.
				Thread thread = new Thread(new ThreadStart(SettingsController.Instance.Save))
				{
					Name = "SavingThread"
				};
				thread.Start();
				ManagedConnection.Instance.DebugMsg("saving thread started");
			}
			else
			{
				base.Close();
			}
		}

		private void OnCloseClicked(object sender, EventArgs e)
		{
			base.Close();
		}

		/// <summary>
		/// Log callback that forwards a message to the debug log only while debug mode is on.
		/// </summary>
		private void OnLog(string msg)
		{
			if (DebugFlags.IsDebug())
			{
				ManagedConnection.Instance.DebugMsg(msg);
			}
		}

		/// <summary>
		/// Lets the user pick additional entities and shows them as a comma-separated list in the
		/// text box.
		/// </summary>
		private void OnSelectAdditionalEntitiesClick(object sender, EventArgs e)
		{
			EntitySelectionForm entitySelectForm = new EntitySelectionForm(true)
			{
				Text = "Select Additional Entities"
			};
			entitySelectForm.CheckedEntities.Clear();
			entitySelectForm.CheckedEntities.AddRange(SettingsController.Instance.AdditionalEntities);
			if (entitySelectForm.ShowDialog() == DialogResult.OK)
			{
				SettingsController.Instance.AdditionalEntities.Clear();
				SettingsController.Instance.AdditionalEntities.AddRange(entitySelectForm.CheckedEntities);
				this.additionalEntitiesTextBox.Text = string.Empty;
				// Each name is followed by a comma and the trailing comma is then trimmed, e.g.
				// "account" and "contact" give "account,contact,", then "account,contact"; an
				// empty selection leaves the box empty.
				foreach (string additionalEntity in SettingsController.Instance.AdditionalEntities)
				{
					additionalEntitiesTextBox.Text = additionalEntitiesTextBox.Text + additionalEntity + ",";
				}
				this.additionalEntitiesTextBox.Text = this.additionalEntitiesTextBox.Text.Trim(new char[] { ',' });
			}
		}

		/// <summary>
		/// Same flow as the additional-entities picker, for the entities that are not shown; the
		/// text is built from the dialog's list, which was just copied into the settings.
		/// </summary>
		private void OnSelectEntitiesDontShowClick(object sender, EventArgs e)
		{
			EntitySelectionForm entitySelectForm = new EntitySelectionForm(true)
			{
				Text = "Select Entities don't show"
			};
			entitySelectForm.CheckedEntities.Clear();
			entitySelectForm.CheckedEntities.AddRange(SettingsController.Instance.EntitiesDontShow);
			if (entitySelectForm.ShowDialog() == DialogResult.OK)
			{
				SettingsController.Instance.EntitiesDontShow.Clear();
				SettingsController.Instance.EntitiesDontShow.AddRange(entitySelectForm.CheckedEntities);
				this.entitiesDontShowTextBox.Text = string.Empty;
				foreach (string str in entitySelectForm.CheckedEntities)
				{
					entitiesDontShowTextBox.Text = entitiesDontShowTextBox.Text + str + ",";
				}
				this.entitiesDontShowTextBox.Text = this.entitiesDontShowTextBox.Text.Trim(new char[] { ',' });
			}
		}

		/// <summary>
		/// Multi-select picker for the SharePoint document entities; there is no text box to
		/// refresh.
		/// </summary>
		private void OnSelectSharePointEntitiesClick(object sender, EventArgs e)
		{
			EntitySelectionForm entitySelectForm = new EntitySelectionForm(false);
			entitySelectForm.multiSelect = true;
			entitySelectForm.Text = "Select Entities";
			entitySelectForm.CheckedEntities.Clear();
			entitySelectForm.CheckedEntities.AddRange(SettingsController.Instance.SharePointDocumentsEntities);
			if (entitySelectForm.ShowDialog() == DialogResult.OK)
			{
				SettingsController.Instance.SharePointDocumentsEntities.Clear();
				SettingsController.Instance.SharePointDocumentsEntities.AddRange(entitySelectForm.CheckedEntities);
			}
		}

		/// <summary>
		/// Three-state picker: checked, unchecked and indeterminate entries map to the Selected,
		/// NotSelected and Default lists.
		/// </summary>
		private void OnSelectNewFolderForEntitiesClick(object sender, EventArgs e)
		{
			EntitySelectionForm entitySelectForm = new EntitySelectionForm(false, true)
			{
				Text = "New folder for entities"
			};
			entitySelectForm.CheckedEntities.Clear();
			entitySelectForm.CheckedEntities.AddRange(SettingsController.Instance.SpsNewFolderForEntitiesSelected);
			entitySelectForm.UncheckedEntities.Clear();
			entitySelectForm.UncheckedEntities.AddRange(SettingsController.Instance.SpsNewFolderForEntitiesNotSelected);
			entitySelectForm.IndeterminateEntities.Clear();
			entitySelectForm.IndeterminateEntities.AddRange(SettingsController.Instance.SpsNewFolderForEntitiesDefault);
			// All three lists are cleared before any is refilled, so an entity moved from one
			// state to another ends up in only one list.
			if (entitySelectForm.ShowDialog() == DialogResult.OK)
			{
				SettingsController.Instance.SpsNewFolderForEntitiesSelected.Clear();
				SettingsController.Instance.SpsNewFolderForEntitiesNotSelected.Clear();
				SettingsController.Instance.SpsNewFolderForEntitiesDefault.Clear();
				SettingsController.Instance.SpsNewFolderForEntitiesSelected.AddRange(entitySelectForm.CheckedEntities);
				SettingsController.Instance.SpsNewFolderForEntitiesNotSelected.AddRange(entitySelectForm.UncheckedEntities);
				SettingsController.Instance.SpsNewFolderForEntitiesDefault.AddRange(entitySelectForm.IndeterminateEntities);
			}
		}

		/// <summary>
		/// Picks the default SharePoint location, shows it as a path and stores its parts in the
		/// settings.
		/// </summary>
		private void OnSelectDefaultDocumentsFolderClick(object sender, EventArgs e)
		{
			// Without a server name the folder browser cannot connect, so an error is shown
			// instead.
			if (SettingsController.Instance.SPSServerName == string.Empty)
			{
				MessageBox.Show(this, "Please specify the SharePoint-Servername", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			else
			{
				SharePointFolderBrowser selectFolderForm = new SharePointFolderBrowser(SettingsController.Instance.SPSServerName, SettingsController.Instance.SpsHttps, AppContext.CertFilePath, AppContext.Instance.InstallationDirectory)
				{
					Text = "Select Default Documents Folder"
				};
				if (selectFolderForm.ShowDialog() == DialogResult.OK)
				{
					// The path shown leaves out empty parts: no site gives "List" or
					// "List/Folder", a site without folder gives "Site/List", and all three give
					// "Site/List/Folder".
					if (selectFolderForm.SelectedSite == string.Empty)
					{
						string str = selectFolderForm.SelectedListName;
						if (selectFolderForm.SelectedFolderName != string.Empty)
						{
							str = selectFolderForm.SelectedListName + "/" + selectFolderForm.SelectedFolderName;
						}
						this.defaultDocumentsFolderTextBox.Text = str;
					}
					else if (selectFolderForm.SelectedFolderName == string.Empty)
					{
						this.defaultDocumentsFolderTextBox.Text = selectFolderForm.SelectedSite + "/" + selectFolderForm.SelectedListName;
					}
					else
					{
						this.defaultDocumentsFolderTextBox.Text = selectFolderForm.SelectedSite + "/" + selectFolderForm.SelectedListName + "/" + selectFolderForm.SelectedFolderName;
					}
					// The separate parts are stored as well as the shown path.
					SettingsController.Instance.SpsDocumentsDefaultListId = selectFolderForm.SelectedListId;
					SettingsController.Instance.SpsDocumentsDefaultList = selectFolderForm.SelectedListName;
					SettingsController.Instance.SpsDocumentsDefaultFolder = selectFolderForm.SelectedFolderName;
					SettingsController.Instance.SpsDocumentsDefaultSite = selectFolderForm.SelectedSite;
					SettingsController.Instance.SpsDocumentsDefaultListInternalName = selectFolderForm.SelectedListSite;
				}
			}
		}

		/// <summary>
		/// Edits the per-entity SharePoint folder map, keyed by entity name with a ListLocation
		/// value.
		/// </summary>
		private void OnSelectFolderForEntitiesClick(object sender, EventArgs e)
		{
			if (DebugFlags.IsDebug())
			{
				ManagedConnection.Instance.DebugMsg("btConfFolders_Click start");
			}
			EntityFolderForm entitySpecificSelectForm = new EntityFolderForm();
			entitySpecificSelectForm.Text = "Select folder for entities";
			entitySpecificSelectForm.SpsFolderEntitySpecificFolders.Clear();
			// The dialog gets its own dictionary filled entry by entry, and its entries are copied
			// back only on OK.
			foreach (KeyValuePair<string, ListLocation> pair in SettingsController.Instance.SpsFolderEntitySpecificFolders)
			{
				entitySpecificSelectForm.SpsFolderEntitySpecificFolders.Add(pair.Key, pair.Value);
			}
			if (DebugFlags.IsDebug())
			{
				ManagedConnection.Instance.DebugMsg("btnConfFolders_Click show dialog");
			}
			if (entitySpecificSelectForm.ShowDialog() == DialogResult.OK)
			{
				SettingsController.Instance.SpsFolderEntitySpecificFolders.Clear();
				foreach (KeyValuePair<string, ListLocation> pair in entitySpecificSelectForm.SpsFolderEntitySpecificFolders)
				{
					SettingsController.Instance.SpsFolderEntitySpecificFolders.Add(pair.Key, pair.Value);
				}
			}
		}

		/// <summary>
		/// Probes UploadFile.asmx with a plain web request and the stored SharePoint credentials;
		/// any exception, including a missing certificate file or an HTTP error, makes the result
		/// false.
		/// </summary>
		private bool IsUploadFileSvcAvailable()
		{
			bool result;
			try
			{
				// With https the client certificate file must exist, and the certificate is added
				// to the service proxy; over plain http no certificate is used.
				if (SettingsController.Instance.SpsHttps)
				{
					this._uploadService.Url = "https://" + SettingsController.Instance.SPSServerName + "/_vti_bin/UploadFile.asmx";
					if (ManagedConnection.Instance.InitParameters.UseWebProxy)
					{
						// The requests go through the system's configured proxy.
						this._uploadService.Proxy = WebRequest.DefaultWebProxy;
					}
					if (!File.Exists(AppContext.CertFilePath))
					{
						throw new FileNotFoundException("File not found", AppContext.CertFilePath);
					}
					X509Certificate clientCert = X509Certificate.CreateFromCertFile(AppContext.CertFilePath);
					this._uploadService.ClientCertificates.Add(clientCert);
				}
				else
				{
					this._uploadService.Url = "http://" + SettingsController.Instance.SPSServerName + "/_vti_bin/UploadFile.asmx";
					if (ManagedConnection.Instance.InitParameters.UseWebProxy)
					{
						this._uploadService.Proxy = WebRequest.DefaultWebProxy;
					}
				}
				WebRequest webRequest = WebRequest.Create(this._uploadService.Url);
				webRequest.Credentials = SettingsController.Instance.SharePointCredentials;
				// The service counts as available only if the response was not redirected, meaning
				// the final URI equals the requested URL exactly. A login or error redirect yields
				// false. The response is closed, as an open one holds one of the two connections
				// to the server and the third check would wait for it until it times out.
				using (WebResponse response = webRequest.GetResponse())
				{
					if (response.ResponseUri.AbsoluteUri == this._uploadService.Url)
					{
						result = true;
					}
					else
					{
						result = false;
					}
				}
			}
			catch (Exception ex)
			{
				if (DebugFlags.IsDebug())
				{
					ManagedConnection.Instance.DebugMsg("IsUploadFileSvcAvailable exception: " + ex.Message + Environment.NewLine + ex.StackTrace);
				}
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Checks the service version with the credentials stored in the settings.
		/// </summary>
		private bool IsUploadFileSvcLatestVersion()
		{
			return this.IsUploadFileSvcLatestVersion(SettingsController.Instance.SharePointCredentials);
		}

		/// <summary>
		/// Returns true when the service reports a version whose second dot-separated part is 3,
		/// and asks for other credentials after a 401 error.
		/// </summary>
		private bool IsUploadFileSvcLatestVersion(ICredentials credentials)
		{
			bool result;
			try
			{
				// Same URL, proxy and certificate setup as IsUploadFileSvcAvailable; a missing
				// certificate file lands in the outer catch and gives false.
				if (SettingsController.Instance.SpsHttps)
				{
					this._uploadService.Url = "https://" + SettingsController.Instance.SPSServerName + "/_vti_bin/UploadFile.asmx";
					if (ManagedConnection.Instance.InitParameters.UseWebProxy)
					{
						this._uploadService.Proxy = WebRequest.DefaultWebProxy;
					}
					if (!File.Exists(AppContext.CertFilePath))
					{
						throw new FileNotFoundException("File not found", AppContext.CertFilePath);
					}
					X509Certificate clientCert = X509Certificate.CreateFromCertFile(AppContext.CertFilePath);
					this._uploadService.ClientCertificates.Add(clientCert);
				}
				else
				{
					this._uploadService.Url = "http://" + SettingsController.Instance.SPSServerName + "/_vti_bin/UploadFile.asmx";
					if (ManagedConnection.Instance.InitParameters.UseWebProxy)
					{
						this._uploadService.Proxy = WebRequest.DefaultWebProxy;
					}
				}
				try
				{
					this._uploadService.Credentials = credentials;
					string version = this._uploadService.WebServiceVersion();
					string[] parts = version.Split(new char[]
					{
						'.'
					}, StringSplitOptions.RemoveEmptyEntries);
					if (Convert.ToInt32(parts[1]) == 3)
					{
						result = true;
					}
					else
					{
						result = false;
					}
				}
				catch (WebException ex)
				{
					// A WebException whose message does not contain "401" is treated as passing,
					// and the result is true.
					if (!ex.Message.ToLower().Contains("401"))
					{
						return true;
					}
					// On 401 the user may retry with other credentials; No or a cancelled login
					// gives false.
					string message = "DCP is not able to check the WebService Version because of following error:" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + "Would you like to login with another user to check the WebService Version?";
					if (MessageBox.Show(this, message, "DocumentsCorePack", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.No)
					{
						result = false;
					}
					else
					{
						CredentialForm credentialForm = new CredentialForm();
						if (credentialForm.ShowDialog() == DialogResult.Cancel)
						{
							result = false;
						}
						else
						{
							// The retry recurses with the entered credentials, so another 401 asks
							// again until the user declines, cancels or the check succeeds.
							result = this.IsUploadFileSvcLatestVersion(new NetworkCredential(credentialForm.User, credentialForm.Password, credentialForm.Domain));
						}
					}
				}
				catch (Exception ex2)
				{
					if (DebugFlags.IsDebug())
					{
						ManagedConnection.Instance.DebugMsg("IsUploadFileSvcLatestVersion error: " + ex2.Message + ex2.StackTrace);
					}
					result = false;
				}
				return result;
			}
			catch (Exception ex3)
			{
				if (DebugFlags.IsDebug())
				{
					ManagedConnection.Instance.DebugMsg("IsUploadFileSvcAvailable exception: " + ex3.Message + Environment.NewLine + ex3.StackTrace);
				}
				result = false;
				return result;
			}
		}

		/// <summary>
		/// Resets all SharePoint-specific settings when the user confirms a server change; with an
		/// empty server box nothing happens.
		/// </summary>
		private void OnChangeSharePointServerClick(object sender, EventArgs e)
		{
			if (this.spsServerTextBox.Text.Length > 0)
			{
				DialogResult dialogResult = MessageBox.Show(this, "When you change your SharePoint server, all server settings will be resetted.\r\n\r\nDo you want to change your SharePoint server?", "Change SharePoint server", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
				if (dialogResult == DialogResult.Yes)
				{
					this.spsServerTextBox.SelectAll();
					this.useCertificateCheckBox.Checked = false;
					SettingsController.Instance.SpsDocumentsDefaultFolder = string.Empty;
					SettingsController.Instance.SpsDocumentsDefaultListId = string.Empty;
					SettingsController.Instance.SpsDocumentsDefaultList = string.Empty;
					SettingsController.Instance.SpsDocumentsDefaultSite = string.Empty;
					this.defaultDocumentsFolderTextBox.Text = string.Empty;
					SettingsController.Instance.SpsFolderEntitySpecificFolders.Clear();
					SettingsController.Instance.SpsNewFolderForEntitiesSelected.Clear();
					SettingsController.Instance.SpsNewFolderForEntitiesNotSelected.Clear();
					SettingsController.Instance.SpsNewFolderForEntitiesDefault.Clear();
					// The Default list is refilled with every customizable entity's logical name,
					// so after the reset each entity is back in the default state of the
					// new-folder picker.
					foreach (EntityMetadata entity in AppContext.Instance.OrgMetadata.CustomizeableEntities)
					{
						SettingsController.Instance.SpsNewFolderForEntitiesDefault.Add(entity.LogicalName);
					}
					SettingsController.Instance.SharePointDocumentsEntities.Clear();
					this.rootSiteTextBox.Text = string.Empty;
					this.listComboBox.Items.Clear();
					this.spsSitesTextBox.Text = string.Empty;
					SettingsController.Instance.SpsSitesEntitySpecificConfiguration.Clear();
					SettingsController.Instance.SpsSitesRelations.Clear();
					SettingsController.Instance.SpsSitesEntityName.Clear();
				}
				else if (dialogResult == DialogResult.No)
				{
					// Declining moves focus away from the server box to the next control.
					this.SelectNextControl(this.spsServerTextBox, true, false, true, true);
				}
			}
		}

		private void OnBrowseLocalFolderClick(object sender, EventArgs e)
		{
			if (this.folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				// A backslash is appended, so "C:\Docs" becomes "C:\Docs\".
				this.localFolderTextBox.Text = this.folderBrowserDialog.SelectedPath + "\\";
			}
		}

		/// <summary>
		/// Edits the file-explorer folders per entity with the same copy-in, copy-back-on-OK flow.
		/// </summary>
		private void OnSelectFxEntitySpecificFoldersClick(object sender, EventArgs e)
		{
			FxFolderForm entitySpecificSelectForm = new FxFolderForm();
			entitySpecificSelectForm.Text = "Select folder for entities";
			entitySpecificSelectForm.FxEntitySpecificFolders.Clear();
			entitySpecificSelectForm.FxEntitySpecificFolders.AddRange(SettingsController.Instance.FxEntitySpecificFolders);
			if (entitySpecificSelectForm.ShowDialog() == DialogResult.OK)
			{
				SettingsController.Instance.FxEntitySpecificFolders.Clear();
				SettingsController.Instance.FxEntitySpecificFolders.AddRange(entitySpecificSelectForm.FxEntitySpecificFolders);
			}
		}

		/// <summary>
		/// Multi-select picker for the file-explorer document entities, parallel to the SharePoint
		/// one.
		/// </summary>
		private void OnSelectFileExplorerEntitiesClick(object sender, EventArgs e)
		{
			EntitySelectionForm entitySelectForm = new EntitySelectionForm(false);
			entitySelectForm.multiSelect = true;
			entitySelectForm.Text = "Select Entities";
			entitySelectForm.CheckedEntities.Clear();
			entitySelectForm.CheckedEntities.AddRange(SettingsController.Instance.FileExplorerDocumentsEntities);
			if (entitySelectForm.ShowDialog() == DialogResult.OK)
			{
				SettingsController.Instance.FileExplorerDocumentsEntities.Clear();
				SettingsController.Instance.FileExplorerDocumentsEntities.AddRange(entitySelectForm.CheckedEntities);
			}
		}

		/// <summary>
		/// Edits the display attribute used per entity for folder names, again copied back only on
		/// OK.
		/// </summary>
		private void OnSelectDisplayAttributeClick(object sender, EventArgs e)
		{
			DisplayAttributeForm individualAttributesForm = new DisplayAttributeForm(false)
			{
				Text = "Select Display Attribute for Entities"
			};
			individualAttributesForm.EntityAttributes.Clear();
			individualAttributesForm.EntityAttributes.AddRange(SettingsController.Instance.FolderDisplayAttribute);
			if (individualAttributesForm.ShowDialog() == DialogResult.OK)
			{
				SettingsController.Instance.FolderDisplayAttribute.Clear();
				SettingsController.Instance.FolderDisplayAttribute.AddRange(individualAttributesForm.EntityAttributes);
			}
		}

		private void OnBrowseCertificateClick(object sender, EventArgs e)
		{
			// Cancelling unchecks the certificate option; the path is still assigned afterwards
			// from the dialog's FileName, whatever it holds after the cancel.
			if (this.certificateFileDialog.ShowDialog(this) == DialogResult.Cancel)
			{
				this.useCertificateCheckBox.Checked = false;
			}
			AppContext.CertFilePath = this.certificateFileDialog.FileName;
		}

		private void OnPlaceholderClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Rebuilds the tree: one node per customizable entity, with one child per referencing
		/// entity reached through its one-to-many relationships.
		/// </summary>
		private void LoadEntityTree(TreeView v)
		{
			v.Nodes.Clear();
			foreach (EntityMetadata entity in AppContext.Instance.OrgMetadata.CustomizeableEntities)
			{
				// An entity without a display name in the user's language gets no node.
				if (entity.DisplayName == null || entity.DisplayName.UserLocalizedLabel == null)
					continue;
				// Skip entities whose type code is 1071. An entity with no type code is kept.
				if (entity.ObjectTypeCode != 1071)
				{
					// Entities with type code 4201 are skipped the same way.
					if (entity.ObjectTypeCode != 4201)
					{
						// The node keeps the EntityMetadata in Tag and the logical name in Name,
						// which Nodes.Find and RestoreLineItemCountTree use for lookups.
						TreeNode treeNode = new TreeNode();
						treeNode.Tag = entity;
						treeNode.Text = entity.DisplayName.UserLocalizedLabel.Label;
						treeNode.Name = entity.LogicalName;
						// Entities whose IsManaged is false get a crimson background with white
						// text.
						if (!entity.IsManaged.Value)
						{
							treeNode.BackColor = Color.Crimson;
							treeNode.ForeColor = Color.White;
						}
						foreach (OneToManyRelationshipMetadata relationship in entity.OneToManyRelationshipsOnDemand(AppContext.Instance.OrgMetadata))
						{
							EntityMetadata entityMetadata = AppContext.Instance.OrgMetadata[relationship.ReferencingEntity];
							// A referencing entity gets a child only if it has a localized display
							// name, is customizable itself and is not one of the excluded activity
							// types.
							if (entityMetadata != null && entityMetadata.DisplayName != null && entityMetadata.DisplayName.UserLocalizedLabel != null && AppContext.Instance.OrgMetadata.CustomizeableEntities.Contains(entityMetadata) && !this.IsExcludedActivity(entityMetadata))
							{
								TreeNode treeNode2 = new TreeNode();
								// A child's Tag is a list of relationships, because one
								// referencing entity can point to the parent through several
								// relationships.
								treeNode2.Tag = new List<OneToManyRelationshipMetadata>();
								(treeNode2.Tag as List<OneToManyRelationshipMetadata>).Add(relationship);
								treeNode2.Text = entityMetadata.DisplayCollectionName.UserLocalizedLabel.Label;
								treeNode2.Name = entityMetadata.LogicalName;
								// Children are keyed by the referencing entity's logical name; a
								// second relationship to the same entity goes into the existing
								// child's list instead of a new node.
								TreeNode[] existingNodes = treeNode.Nodes.Find(entityMetadata.LogicalName, false);
								if (existingNodes.Length > 0)
								{
									(existingNodes[0].Tag as List<OneToManyRelationshipMetadata>).Add(relationship);
								}
								else
								{
									treeNode.Nodes.Add(treeNode2);
								}
							}
						}
						// For entities whose IsManaged is false, a document summary XML is built
						// from the node's children and added to DocumentSummarySettings.
						if (!entity.IsManaged.Value)
						{
							XmlDocument documentSummaryFromEntity = this.BuildDocumentSummary(entity, treeNode.Nodes, true);
							if (DebugFlags.IsDebug())
							{
								ManagedConnection.Instance.DebugMsg("get xml for: " + entity.LogicalName + " \\ " + documentSummaryFromEntity);
							}
							SettingsController.Instance.DocumentSummarySettings.Add(entity.LogicalName, documentSummaryFromEntity, true);
						}
						// Only entities with at least one child node are added to the tree.
						if (treeNode.Nodes.Count > 0)
						{
							v.Nodes.Add(treeNode);
						}
					}
				}
			}
			// Runs after the loop's document summary additions.
			SettingsController.Instance.SetAllUnchanged();
		}

		/// <summary>
		/// Matches the seven activity entity names by exact, case-sensitive comparison.
		/// </summary>
		private bool IsExcludedActivity(EntityMetadata entity)
		{
			return entity.LogicalName == "task" || entity.LogicalName == "fax" || entity.LogicalName == "phonecall" || entity.LogicalName == "email" || entity.LogicalName == "letter" || entity.LogicalName == "appointment" || entity.LogicalName == "serviceappointment";
		}

		/// <summary>
		/// Re-checks the entitiesTreeView nodes from the stored line-item XML and adds one
		/// LineItemCountTreeEntity per top-level node to the formatting list.
		/// </summary>
		private void RestoreLineItemCountTree()
		{
			XmlDocument lineItemCountSettings = SettingsController.Instance.LineItemCountSettings;
			// Empty settings XML means nothing to restore, and the formatting list is then left
			// unchanged as well.
			if (string.IsNullOrEmpty(lineItemCountSettings.OuterXml))
			{
				return;
			}
			// Each child of the root element is matched by its Name attribute to an entity node,
			// and each of its own children by Name to a relationship node below it; unmatched
			// names are skipped.
			foreach (XmlNode xmlNode in lineItemCountSettings.DocumentElement.ChildNodes)
			{
				XmlAttribute attribute = xmlNode.Attributes["Name"];
				if (attribute == null)
				{
					continue;
				}
				TreeNode[] entityNodes = this.entitiesTreeView.Nodes.Find(attribute.Value, false);
				if (entityNodes.Length > 0)
				{
					foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
					{
						XmlAttribute attribute2 = xmlNode2.Attributes["Name"];
						TreeNode[] relationshipNodes = entityNodes[0].Nodes.Find(attribute2.Value, false);
						if (relationshipNodes.Length > 0)
						{
							relationshipNodes[0].Checked = true;
							relationshipNodes[0].Parent.Expand();
						}
					}
				}
			}
			// A parent is checked only if all its children are, e.g. 2 of 3 checked leaves it
			// unchecked.
			foreach (TreeNode treeNode in this.entitiesTreeView.Nodes)
			{
				int checkedCount = 0;
				foreach (TreeNode treeNode2 in treeNode.Nodes)
				{
					if (treeNode2.Checked)
					{
						checkedCount++;
					}
				}
				if (checkedCount == treeNode.Nodes.Count)
				{
					treeNode.Checked = true;
				}
				else
				{
					treeNode.Checked = false;
				}
				// The entity is flagged true if any child is checked, so 2 of 3 checked gives
				// true; the entry is appended without clearing earlier entries of the list.
				if (checkedCount != 0)
				{
					AppContext.Instance.Settings.LineItemFormattingEntityList.Add(new LineItemCountTreeEntity((treeNode.Tag as EntityMetadata).LogicalName, (treeNode.Tag as EntityMetadata).LogicalName, true));
				}
				else
				{
					AppContext.Instance.Settings.LineItemFormattingEntityList.Add(new LineItemCountTreeEntity((treeNode.Tag as EntityMetadata).LogicalName, (treeNode.Tag as EntityMetadata).LogicalName, false));
				}
			}
		}
	}
}
