/*
 * Dialog for picking one text attribute of an entity, fed by the metadata cache on
 * AppContext.Instance, so opening it can open the CRM connection if none exists yet. The
 * constructor keeps the entity's logical name, and Load uses it to set the heading and fill the
 * drop-down with ComboBoxItem entries that show the label and carry the logical name. OK copies
 * the chosen entry into the two properties before the button's DialogResult closes the form.
 */
using System;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using System.ComponentModel;
using DocumentsCorePackServerConfig.Controller;

namespace DocumentsCorePackServerConfig.Forms
{
	/// <summary>
	/// Offers the string attributes of one entity. After OK, SelectedValue holds the logical name
	/// and SelectedDisplayName the label. Both stay empty until OK is clicked.
	/// </summary>
	public class AttributeListForm : Form
	{
		public string SelectedValue
		{
			get { return selectedValue; }

		}

		public string SelectedDisplayName
		{
			get { return selectedDisplayName; }
		}
		private Container components = null;
		private ComboBox comboBox1;
		private Label label1;
		private Button btCancel;
		private Button btOk;
		private string entityName = string.Empty;
		private string selectedValue = string.Empty;
		private string selectedDisplayName = string.Empty;

		/// <summary>
		/// entity must be a logical name, because Load matches it against
		/// EntityMetadata.LogicalName and uses it as the key into the metadata cache.
		/// </summary>
		public AttributeListForm(string entity)
		{
			InitializeComponent();
			entityName = entity;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
				if(components!=null)
					components.Dispose();

			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		private void InitializeComponent()
		{
			this.comboBox1 = new ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btCancel = new System.Windows.Forms.Button();
			this.btOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new System.Drawing.Point(16, 32);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(304, 21);
			this.comboBox1.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(312, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "label1";
			// 
			// btCancel
			// 
			this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(152, 72);
			this.btCancel.Name = "btCancel";
			this.btCancel.TabIndex = 6;
			this.btCancel.Text = "Cancel";
			// 
			// btOk
			// 
			this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOk.Location = new System.Drawing.Point(240, 72);
			this.btOk.Name = "btOk";
			this.btOk.TabIndex = 5;
			this.btOk.Text = "OK";
			this.btOk.Click += new System.EventHandler(this.btOk_Click);
			// 
			// AttributeListWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(338, 106);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "AttributeListWindow";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "AttributeListWindow";
			this.Load += new System.EventHandler(this.AttributeListWindow_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void AttributeListWindow_Load(object sender, EventArgs e)
		{
            // If the entity is not in the customizable list, the label keeps its designer text.
            foreach (Microsoft.Xrm.Sdk.Metadata.EntityMetadata emd in AppContext.Instance.MetadataCache.CustomizeableEntities)
			{
                if (emd.LogicalName == entityName)
				{
                    label1.Text = "Select display-attribute for " + emd.DisplayName.UserLocalizedLabel.Label;
				}
			}
            // The attributes are copied into a new list, so the sort below reorders only this
            // copy.
            System.Collections.Generic.List<Microsoft.Xrm.Sdk.Metadata.AttributeMetadata> cola = new System.Collections.Generic.List<Microsoft.Xrm.Sdk.Metadata.AttributeMetadata>( AppContext.Instance.MetadataCache[entityName].AttributesOnDemand(AppContext.Instance.MetadataCache, Microsoft.Xrm.Sdk.Metadata.EntityFilters.All));
            // Sorted by logical name, so the list order follows logical names, not the labels
            // shown.
            cola.Sort(delegate(Microsoft.Xrm.Sdk.Metadata.AttributeMetadata a1, Microsoft.Xrm.Sdk.Metadata.AttributeMetadata a2) { return a1.LogicalName.CompareTo(a2.LogicalName); });
			
			ComboBoxItem cbi;
			foreach(Microsoft.Xrm.Sdk.Metadata.AttributeMetadata amd in cola)
			{
                // Only string attributes that have a user-localized label are offered.
                if (amd.AttributeType.ToString().ToLower() == "string" && amd.DisplayName.UserLocalizedLabel != null)
				{
                    // The label goes in as DisplayName and the logical name as DataValue, and
                    // btOk_Click reads both back.
                    cbi = new ComboBoxItem(amd.DisplayName.UserLocalizedLabel.Label, amd.LogicalName);
					comboBox1.Items.Add(cbi);
				}
			}

			comboBox1.DisplayMember = "DisplayName";
			// The first entry is preselected so OK has a value without the user choosing one.
			if (comboBox1.Items.Count > 0)
				comboBox1.SelectedIndex = 0;
			// With nothing to choose there is nothing for OK to take.
			btOk.Enabled = comboBox1.Items.Count > 0;
		}

		private void btOk_Click(object sender, EventArgs e)
		{
			// SelectedItem is not null here: the list is a DropDownList, OK is disabled when it is
			// empty, and Load preselects the first entry. Cancel skips this handler, so both
			// properties stay empty.
			selectedValue = ((ComboBoxItem)comboBox1.SelectedItem).DataValue;
			selectedDisplayName = ((ComboBoxItem)comboBox1.SelectedItem).DisplayName;
		}

	}
}
