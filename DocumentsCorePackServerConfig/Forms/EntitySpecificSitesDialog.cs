/*
 * Lets the user set up a SharePoint site per entity and hands the result back in
 * SiteConfigurations. A caller may fill ProcessedEntities and SiteConfigurations first. Load then
 * builds one row per remaining customizable entity, putting the logical name and any existing site
 * values in hidden cells and using the checkbox to mark whether a setup exists. CellClick only
 * edits rows, either opening SpRelationshipsSiteEntitySpecific for a row or clearing its flag.
 * btOk_Click is the one place that writes the grid into the dictionary, so Cancel leaves the
 * dictionary as it was.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Xrm.Sdk.Metadata;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.Classes;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;

namespace DocumentsCorePackServerConfig.Forms
{
	/// <summary>
	/// Lists customizable entities with a per-entity SharePoint site setup. Site URL, template
	/// names and library name ride along in hidden columns until OK writes them back to
	/// SiteConfigurations.
	/// </summary>
	public class EntitySpecificSitesDialog : Form
	{
		private DataGridView dwEntityList;
		private DataGridViewTextBoxColumn clmEntityName;
		private DataGridViewButtonColumn clmConfigureButton;
		private DataGridViewButtonColumn clmResetButton;
		private DataGridViewCheckBoxColumn clmCustomConfigurationAvailable;
		/// <summary>
		/// Hidden key column: the visible column shows the label, while this one holds the logical
		/// name that both handlers use as the SiteConfigurations key.
		/// </summary>
		private System.Windows.Forms.DataGridViewTextBoxColumn clmEntitySchemaName;
		/// <summary>
		/// These four hidden cells are filled only in Load for configured rows and after the site
		/// dialog returns OK, which is why both handlers read them only where the checkbox is true.
		/// </summary>
		private System.Windows.Forms.DataGridViewTextBoxColumn clmSiteUrl;
		private System.Windows.Forms.DataGridViewTextBoxColumn clmTemplateDisplayName;
		private System.Windows.Forms.DataGridViewTextBoxColumn clmTemplateInternalName;
		private System.Windows.Forms.DataGridViewTextBoxColumn clmDocLibName;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.Button btOk;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code

		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.dwEntityList = new System.Windows.Forms.DataGridView();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOk = new System.Windows.Forms.Button();
			this.clmEntityName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.clmConfigureButton = new System.Windows.Forms.DataGridViewButtonColumn();
			this.clmResetButton = new System.Windows.Forms.DataGridViewButtonColumn();
			this.clmCustomConfigurationAvailable = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.clmEntitySchemaName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.clmSiteUrl = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.clmTemplateDisplayName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.clmTemplateInternalName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.clmDocLibName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.dwEntityList)).BeginInit();
			this.SuspendLayout();
			// 
			// dwEntityList
			// 
			this.dwEntityList.AllowUserToAddRows = false;
			this.dwEntityList.AllowUserToDeleteRows = false;
			this.dwEntityList.AllowUserToResizeColumns = false;
			this.dwEntityList.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.BackColor = System.Drawing.Color.WhiteSmoke;
			this.dwEntityList.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this.dwEntityList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.clmEntityName,
			this.clmConfigureButton,
			this.clmResetButton,
			this.clmCustomConfigurationAvailable,
			this.clmEntitySchemaName,
			this.clmSiteUrl,
			this.clmTemplateDisplayName,
			this.clmTemplateInternalName,
			this.clmDocLibName});
			this.dwEntityList.Location = new System.Drawing.Point(8, 8);
			this.dwEntityList.MultiSelect = false;
			this.dwEntityList.Name = "dwEntityList";
			this.dwEntityList.RowHeadersVisible = false;
			this.dwEntityList.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.dwEntityList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dwEntityList.ShowCellErrors = false;
			this.dwEntityList.ShowCellToolTips = false;
			this.dwEntityList.ShowEditingIcon = false;
			this.dwEntityList.ShowRowErrors = false;
			this.dwEntityList.Size = new System.Drawing.Size(511, 360);
			this.dwEntityList.TabIndex = 2;
			this.dwEntityList.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dwEntityList_CellClick);
			this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(355, 376);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 23);
			this.btCancel.TabIndex = 4;
			this.btCancel.Text = "Cancel";
			this.btOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOk.Location = new System.Drawing.Point(443, 376);
			this.btOk.Name = "btOk";
			this.btOk.Size = new System.Drawing.Size(75, 23);
			this.btOk.TabIndex = 3;
			this.btOk.Text = "OK";
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// clmEntityName
			// 
			this.clmEntityName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.clmEntityName.HeaderText = "Entity Name";
			this.clmEntityName.Name = "clmEntityName";
			this.clmEntityName.ReadOnly = true;
			this.clmConfigureButton.HeaderText = "";
			this.clmConfigureButton.Name = "clmConfigureButton";
			this.clmResetButton.HeaderText = "";
			this.clmResetButton.Name = "clmResetButton";
			this.clmResetButton.Width = 30;
			this.clmCustomConfigurationAvailable.HeaderText = "Custom Configuration";
			this.clmCustomConfigurationAvailable.Name = "clmCustomConfigurationAvailable";
			this.clmCustomConfigurationAvailable.ReadOnly = true;
			this.clmCustomConfigurationAvailable.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.clmCustomConfigurationAvailable.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			this.clmCustomConfigurationAvailable.Width = 150;
			// 
			// clmEntitySchemaName
			// 
			this.clmEntitySchemaName.HeaderText = "clmEntitySchemaName";
			this.clmEntitySchemaName.Name = "clmEntitySchemaName";
			this.clmEntitySchemaName.Visible = false;
			// 
			// clmSiteUrl
			// 
			this.clmSiteUrl.HeaderText = "";
			this.clmSiteUrl.Name = "clmSiteUrl";
			this.clmSiteUrl.Visible = false;
			this.clmTemplateDisplayName.HeaderText = "";
			this.clmTemplateDisplayName.Name = "clmTemplateDisplayName";
			this.clmTemplateDisplayName.Visible = false;
			this.clmTemplateInternalName.HeaderText = "";
			this.clmTemplateInternalName.Name = "clmTemplateInternalName";
			this.clmTemplateInternalName.Visible = false;
			this.clmDocLibName.HeaderText = "";
			this.clmDocLibName.Name = "clmDocLibName";
			this.clmDocLibName.Visible = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(531, 413);
			this.ControlBox = false;
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.dwEntityList);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "EntityListWindowSharePointSitesEntitySpecificConfiguration";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "EntityListWindowDisplayAttribute";
			this.TopMost = false;
			this.Load += new System.EventHandler(this.EntityListWindowDisplayAttribute_Load);
			((System.ComponentModel.ISupportInitialize)(this.dwEntityList)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
		/// <summary>
		/// Logical names in this list are left out of the grid. OK never touches their entries in
		/// SiteConfigurations.
		/// </summary>
		List<string> processedEntities = new List<string>();
		/// <summary>
		/// Starts empty; the setter replaces the field, and OK then edits whatever dictionary the
		/// field holds.
		/// </summary>
		AdvancedDictionary<string, EntitySpecificSiteConfigurationHelper> siteConfigurations = new AdvancedDictionary<string, EntitySpecificSiteConfigurationHelper>();

		/// <summary>
		/// Getter only, so callers fill the returned list itself, and must do so before Load runs.
		/// </summary>
		public List<string> ProcessedEntities
		{
			get { return processedEntities; }
		   
		}

		/// <summary>
		/// Keyed by entity logical name. Set before Load to prefill rows, and read after OK.
		/// </summary>
		internal AdvancedDictionary<string, EntitySpecificSiteConfigurationHelper> SiteConfigurations
		{
			get { return siteConfigurations; }
			set { siteConfigurations = value; }
		}		

		public EntitySpecificSitesDialog()
		{
			InitializeComponent();
		}

		private void EntityListWindowDisplayAttribute_Load(object sender, EventArgs e)
		{
			try
			{
				if (DebugFlags.IsEnabled()) { ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("elw load"); }
				if (DebugFlags.IsEnabled()) { ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("open crm access"); }

				List<EntityMetadata> ColEntityMetadata = new List<EntityMetadata>();
				ColEntityMetadata = AppContext.Instance.MetadataCache.CustomizeableEntities;
				int row;
				foreach (EntityMetadata emd in AppContext.Instance.MetadataCache.CustomizeableEntities)
				{
					// Entities without a user-localized display name are skipped.
					if (!processedEntities.Contains(emd.LogicalName) && (emd.DisplayName != null) && (emd.DisplayName.UserLocalizedLabel != null))
					{
						// Worked order: for cache entities A, B, C the inserts at index 0 give C,
						// B, A, and the sort at the end reorders them by label.
						row = 0;
						// Each row goes in at the top; the sort at the end sets the final order.
						dwEntityList.Rows.Insert(row, 1);
						dwEntityList.Rows[row].Cells[clmEntityName.Index].Value = emd.DisplayName.UserLocalizedLabel.Label;
						dwEntityList.Rows[row].Cells[clmEntitySchemaName.Index].Value = emd.LogicalName;
						dwEntityList.Rows[row].Cells[clmResetButton.Index].Value = "X";
						dwEntityList.Rows[row].Cells[clmConfigureButton.Index].Value = "View/Configure";
						EntitySpecificSiteConfigurationHelper helper;
						// An existing setup prefills the hidden cells and checks the box, so
						// pressing OK without edits writes the same values back.
						if (siteConfigurations.ContainsKey(emd.LogicalName))
						{
							helper = siteConfigurations[emd.LogicalName];
							dwEntityList.Rows[row].Cells[clmSiteUrl.Index].Value = helper.SiteUrl;
							dwEntityList.Rows[row].Cells[clmTemplateDisplayName.Index].Value = helper.SpTemplate;
							dwEntityList.Rows[row].Cells[clmTemplateInternalName.Index].Value = helper.SpTemplateInternalName;
							dwEntityList.Rows[row].Cells[clmDocLibName.Index].Value = helper.DoclibName;
							dwEntityList.Rows[row].Cells[clmCustomConfigurationAvailable.Index].Value = true;
						}
						else
						{
							// Every row must get this flag, because OK and CellClick cast it
							// straight to bool.
							dwEntityList.Rows[row].Cells[clmCustomConfigurationAvailable.Index].Value = false;
						}

					}
				}
				// Sorting after all inserts means row positions no longer match the cache order;
				// the handlers look up the hidden logical name per row, so they are unaffected.
				dwEntityList.Sort(clmEntityName, System.ComponentModel.ListSortDirection.Ascending);
			}
			catch (Exception ex)
			{
				// Errors are only shown. Rows added before the failure stay in the grid.
				if (DebugFlags.IsEnabled()) { ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("error loading elw: " + ex.Message + Environment.NewLine + ex.StackTrace); }
				// Shown with the form as owner, so the message box stays on top of this dialog.
				MessageBox.Show(this, ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

		}

		/// <summary>
		/// Rebuilds SiteConfigurations from the grid. Checked rows replace their entity's entry and
		/// unchecked rows remove it. The button's DialogResult then closes the form.
		/// </summary>
		private void btOk_Click(object sender, EventArgs e)
		{
			if (DebugFlags.IsEnabled()) { ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("btOk_click start elw spssiteentityspec confg"); }
			foreach (DataGridViewRow dr in dwEntityList.Rows)
			{
				// Load filled this cell for every row, so ToString has a value to work on.
				String entityName = dr.Cells[clmEntitySchemaName.Index].Value.ToString();
				// The cast holds because Load and CellClick only ever store true or false in this
				// cell.
				bool doAdd = (bool)dr.Cells[clmCustomConfigurationAvailable.Index].Value;
				if (doAdd)
				{
					// For checked rows these hidden cells were filled either in Load or after the
					// site dialog returned OK.
					String url = dr.Cells[clmSiteUrl.Index].Value.ToString();
					String template = dr.Cells[clmTemplateDisplayName.Index].Value.ToString();
					String templateInternalName = dr.Cells[clmTemplateInternalName.Index].Value.ToString();
					String doclib = dr.Cells[clmDocLibName.Index].Value.ToString();
					// Removed before Add so the row's values replace any earlier entry for this
					// entity.
					siteConfigurations.Remove(entityName);
					// The constructor takes the internal template name before the display name,
					// the reverse of the grid's column order.
					siteConfigurations.Add(entityName, new EntitySpecificSiteConfigurationHelper(url, templateInternalName, template, doclib));
				}
				else
				{
					siteConfigurations.Remove(entityName);
				}
			}

		}

		/// <summary>
		/// Both column checks run on every click; a click on any other column does nothing.
		/// </summary>
		private void dwEntityList_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			// Header clicks report row -1.
			if (e.RowIndex < 0)
				return;
			if (e.ColumnIndex == clmConfigureButton.Index)
			{

				string entityName = dwEntityList.Rows[e.RowIndex].Cells[clmEntitySchemaName.Index].Value.ToString();
				bool registered = (bool)dwEntityList.Rows[e.RowIndex].Cells[clmCustomConfigurationAvailable.Index].Value;

				// A new site dialog is built for each click, so nothing carries over between rows
				// except the values copied in below.
				SpRelationshipsSiteEntitySpecific sers = new SpRelationshipsSiteEntitySpecific();
				sers.Text = "Configure Site for " + dwEntityList.Rows[e.RowIndex].Cells[clmEntityName.Index].Value.ToString();
				// This gets the display name, not the logical name.
				sers.EntityName = dwEntityList.Rows[e.RowIndex].Cells[clmEntityName.Index].Value.ToString();
				// Fields are prefilled only for rows that are still flagged. A reset row starts
				// empty.
				if (registered)
				{
					sers.SiteUrl = dwEntityList.Rows[e.RowIndex].Cells[clmSiteUrl.Index].Value.ToString();
					sers.TemplateDisplayName = dwEntityList.Rows[e.RowIndex].Cells[clmTemplateDisplayName.Index].Value.ToString();
					sers.TemplateInternalName = dwEntityList.Rows[e.RowIndex].Cells[clmTemplateInternalName.Index].Value.ToString();
					sers.DocLibName = dwEntityList.Rows[e.RowIndex].Cells[clmDocLibName.Index].Value.ToString();
				}
				// Only OK changes the row; on Cancel the flag and hidden values stay as they were,
				// so a reset row stays reset.
				if (sers.ShowDialog(this) == DialogResult.OK)
				{
					// Setting the flag is what makes btOk_Click save these values; without it the
					// row would be dropped from SiteConfigurations.
					dwEntityList.Rows[e.RowIndex].Cells[clmCustomConfigurationAvailable.Index].Value = true;
					dwEntityList.Rows[e.RowIndex].Cells[clmSiteUrl.Index].Value = sers.SiteUrl;
					dwEntityList.Rows[e.RowIndex].Cells[clmTemplateDisplayName.Index].Value = sers.TemplateDisplayName;
					dwEntityList.Rows[e.RowIndex].Cells[clmTemplateInternalName.Index].Value = sers.TemplateInternalName;
					dwEntityList.Rows[e.RowIndex].Cells[clmDocLibName.Index].Value = sers.DocLibName;
				}
			}
			// Reset clears only the flag; the hidden values stay. On OK the row then counts as
			// unconfigured and its entry is removed.
			if(e.ColumnIndex==clmResetButton.Index)
			{
				dwEntityList.Rows[e.RowIndex].Cells[clmCustomConfigurationAvailable.Index].Value = false;
			}
		}

	}
}
