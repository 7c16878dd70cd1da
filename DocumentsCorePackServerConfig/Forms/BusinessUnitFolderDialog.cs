/*
 * Assigns a folder to each active business unit through a grid of name, folder-picker button,
 * reset button, hidden id and chosen folder. The caller sets FolderOverrides before showing the
 * dialog. On load it queries the CRM connection for units whose isdisabled is false, adds one row
 * per unit, shows "(default)" where the unit has no entry, and sorts by name. The picker and reset
 * buttons change only the grid cell. OK then walks every row, removes units left at "(default)"
 * from FolderOverrides and passes the others to Add; Cancel leaves the dictionary as it was.
 */
using ALVORIA.CrmDataProvider;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DocumentsCorePackServerConfig.Classes;

namespace DocumentsCorePackServerConfig.Forms
{
    public class BusinessUnitFolderDialog : Form
    {

        /// <summary>
        /// Maps business unit id to folder path; a unit with no entry is shown with the "(default)"
        /// marker.
        /// </summary>
        private AdvancedDictionary<Guid, string> businessUnitDirecorties = new AdvancedDictionary<Guid, string>();
        /// <summary>
        /// The setter replaces the dictionary, and it must be called before Load, which reads it to
        /// fill the folder cells.
        /// </summary>
        public AdvancedDictionary<Guid, string> FolderOverrides
        {
            get { return this.businessUnitDirecorties; }
            set { this.businessUnitDirecorties = value; }
        }

        private string boxDirectory;
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private DataGridView dwEntityList;
        private Button btCancel;
        private Button btOk;
        private DataGridViewTextBoxColumn clmBusinessUnitName;
        private DataGridViewButtonColumn SelectFolderButton;
        private DataGridViewButtonColumn Reset;
        private IContainer components;
        private FolderBrowserDialog browserDialog;
        private DataGridViewTextBoxColumn clmBusinessUnitGuid;
        private DataGridViewTextBoxColumn clmSelectedFolder;


        public BusinessUnitFolderDialog()
        {
            InitializeComponent();
        }

        public BusinessUnitFolderDialog(string installdir)
        {
            this.boxDirectory = installdir;
            InitializeComponent();
        }

        private void EntityListWindow_Load(object sender, EventArgs e)
        {

            try
            {
                // Sets the browser dialog's root through a shell folder id, here Network.
                FolderBrowserDialogEx.SetRootFolder(this.browserDialog, FolderBrowserDialogEx.CsIdl.Network);

                if (DebugFlags.IsDebugEnabled()) ManagedConnection.Instance.DebugMsg("elw load");

                if (DebugFlags.IsDebugEnabled()) ManagedConnection.Instance.DebugMsg("open crm access");
                
                List<CrmDataProvider.CRMWebService.BusinessUnit> buList = new List<CrmDataProvider.CRMWebService.BusinessUnit>();
                CrmDataProvider.CRMWebService.BusinessUnit bu;

                // Only the id and name are fetched, and the filter keeps units whose isdisabled
                // equals false.
                Microsoft.Xrm.Sdk.Query.ColumnSet cs = new Microsoft.Xrm.Sdk.Query.ColumnSet(new string[] { "businessunitid", "name" });
                Microsoft.Xrm.Sdk.Query.ConditionExpression ceIsDisabled = new Microsoft.Xrm.Sdk.Query.ConditionExpression();
                ceIsDisabled.AttributeName = "isdisabled";
                ceIsDisabled.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.Equal;
                ceIsDisabled.Values.Add(false);

                Microsoft.Xrm.Sdk.Query.FilterExpression fe = new Microsoft.Xrm.Sdk.Query.FilterExpression();
                fe.FilterOperator = Microsoft.Xrm.Sdk.Query.LogicalOperator.And;
                fe.Conditions.Add(ceIsDisabled);

                Microsoft.Xrm.Sdk.Query.QueryExpression qe = new Microsoft.Xrm.Sdk.Query.QueryExpression();
                qe.ColumnSet = cs;
                qe.Criteria = fe;
                qe.EntityName = "businessunit";

                Microsoft.Xrm.Sdk.Messages.RetrieveMultipleRequest rmr = new Microsoft.Xrm.Sdk.Messages.RetrieveMultipleRequest();
                rmr.Query = qe;
                // Runs synchronously on the UI thread, and rows are added only after it returns,
                // so a failed query reaches the catch below with the grid still empty.
                Microsoft.Xrm.Sdk.Messages.RetrieveMultipleResponse rmresp = (Microsoft.Xrm.Sdk.Messages.RetrieveMultipleResponse)AppContext.Instance.ManagedConnection.CrmCommunicator.Execute(rmr);

                foreach (Microsoft.Xrm.Sdk.Entity ent in rmresp.EntityCollection.Entities)
                {
                    // Converts each late-bound entity to the typed class so that Name and
                    // BusinessUnitId can be read.
                    bu = ent.ToEntity<CrmDataProvider.CRMWebService.BusinessUnit>();
                    buList.Add(bu);
                }
                
                foreach (CrmDataProvider.CRMWebService.BusinessUnit lBU in buList)
                {
                    // Every row is inserted at index 0, which reverses the query order until the
                    // sort at the end puts the rows in name order.
                    int newRow = 0;
                    dwEntityList.Rows.Insert(newRow, 1);
                    dwEntityList.Rows[newRow].Cells[clmBusinessUnitName.Index].Value = lBU.Name;
                    // The id is kept as text in the hidden column and is turned back into a Guid
                    // on OK.
                    dwEntityList.Rows[newRow].Cells[clmBusinessUnitGuid.Index].Value = lBU.BusinessUnitId.Value.ToString();
                    dwEntityList.Rows[newRow].Cells[Reset.Index].Value = "X";
                    dwEntityList.Rows[newRow].Cells[SelectFolderButton.Index].Value = "Folder";
                    // Units without an entry get the "(default)" marker, which is the same text
                    // that Reset writes and that OK treats as having no override.
                    if (this.businessUnitDirecorties.ContainsKey(lBU.BusinessUnitId.Value))
                    {
                        dwEntityList.Rows[newRow].Cells[clmSelectedFolder.Index].Value = this.businessUnitDirecorties[lBU.BusinessUnitId.Value];
                    }
                    else
                        dwEntityList.Rows[newRow].Cells[clmSelectedFolder.Index].Value = "(default)";
                }
                dwEntityList.Sort(this.clmBusinessUnitName, ListSortDirection.Ascending);

            }
            catch (Exception ex)
            {
                if (DebugFlags.IsDebugEnabled()) ManagedConnection.Instance.DebugMsg("error loading elw: " + ex.Message + Environment.NewLine + ex.StackTrace);
                MessageBox.Show(this, ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
        }

        private void BtOk_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dwEntityList.Rows)
            {
                // Every row is rebuilt from its cells: the hidden id text gives the key, and the
                // folder text decides between removal and storing.
                Guid guid = new Guid(row.Cells[clmBusinessUnitGuid.Index].Value.ToString());
                string folder = row.Cells[clmSelectedFolder.Index].Value.ToString();
                // An exact, case-sensitive match against the marker set on load and by Reset.
                if (folder == "(default)")
                {
                    this.businessUnitDirecorties.Remove(guid);
                }
                else
                {
                    this.businessUnitDirecorties.Add(guid, folder, true);
                }

            }
        }

        private void BtCancel_Click(object sender, EventArgs e)
        {
        }

        private void DwEntityList_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks report row -1.
            if (e.RowIndex < 0)
                return;
            // The column index tells which button was pressed; clicks in any other column do
            // nothing.
            if (e.ColumnIndex == this.SelectFolderButton.Index)
            {
                this.browserDialog.Description = "Select folder for " + dwEntityList.Rows[e.RowIndex].Cells[this.clmBusinessUnitName.Index].Value.ToString();
                // The cell changes only when the picker returns OK, and FolderOverrides is not
                // touched until the dialog's own OK.
                if (this.browserDialog.ShowDialog() == DialogResult.OK)
                {
                    dwEntityList.Rows[e.RowIndex].Cells[this.clmSelectedFolder.Index].Value = this.browserDialog.SelectedPath;
                }
            }
            else if (e.ColumnIndex == this.Reset.Index)
            {
                if (DebugFlags.IsDebugEnabled()) ManagedConnection.Instance.DebugMsg("dw button clicked: reset folders");
                // Reset rewrites only the cell; the unit's entry leaves FolderOverrides only when
                // OK is pressed.
                dwEntityList.Rows[e.RowIndex].Cells[this.clmSelectedFolder.Index].Value = "(default)";
            }
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the designer-created components; base.Dispose then releases the
            // form and its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Für die Designerunterstützung benötigte Methode - diese Methode
        /// mit dem Code-Editor nicht ändern.
        /// </summary>
        private void InitializeComponent()
        {
            this.dwEntityList = new System.Windows.Forms.DataGridView();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.browserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.clmBusinessUnitName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SelectFolderButton = new System.Windows.Forms.DataGridViewButtonColumn();
            this.Reset = new System.Windows.Forms.DataGridViewButtonColumn();
            this.clmBusinessUnitGuid = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmSelectedFolder = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dwEntityList)).BeginInit();
            this.SuspendLayout();
            // 
            // dwEntityList
            // 
            this.dwEntityList.AllowUserToAddRows = false;
            this.dwEntityList.AllowUserToDeleteRows = false;
            this.dwEntityList.AllowUserToResizeColumns = false;
            this.dwEntityList.AllowUserToResizeRows = false;
            this.dwEntityList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clmBusinessUnitName,
            this.SelectFolderButton,
            this.Reset,
            this.clmBusinessUnitGuid,
            this.clmSelectedFolder});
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
            this.dwEntityList.Size = new System.Drawing.Size(616, 360);
            this.dwEntityList.TabIndex = 2;
            this.dwEntityList.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DwEntityList_CellClick);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(460, 376);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 4;
            this.btCancel.Text = "Cancel";
            this.btCancel.Click += new System.EventHandler(this.BtCancel_Click);
            // 
            // btOk
            // 
            this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOk.Location = new System.Drawing.Point(548, 376);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 3;
            this.btOk.Text = "OK";
            this.btOk.Click += new System.EventHandler(this.BtOk_Click);
            // 
            // clmBusinessUnitName
            // 
            this.clmBusinessUnitName.HeaderText = "Business Unit";
            this.clmBusinessUnitName.Name = "clmBusinessUnitName";
            this.clmBusinessUnitName.ReadOnly = true;
            this.clmBusinessUnitName.Width = 200;
            // 
            // SelectFolderButton
            // 
            this.SelectFolderButton.HeaderText = "";
            this.SelectFolderButton.Name = "clmSelectFolderButton";
            // 
            // Reset
            // 
            this.Reset.HeaderText = "";
            this.Reset.Name = "clmResetButton";
            this.Reset.Width = 30;
            // 
            // clmBusinessUnitGuid
            // 
            this.clmBusinessUnitGuid.HeaderText = "Selected BU Guid";
            this.clmBusinessUnitGuid.Name = "clmBusinessUnitGuid";
            this.clmBusinessUnitGuid.Visible = false;
            // 
            // clmSelectedFolder
            // 
            this.clmSelectedFolder.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.clmSelectedFolder.HeaderText = "Selected Folder";
            this.clmSelectedFolder.Name = "clmSelectedFolder";
            // 
            // BusinessUnitFolderDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(636, 413);
            this.ControlBox = false;
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.dwEntityList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "BusinessUnitsWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EntityListWindow";
            this.TopMost = false;
            this.Load += new System.EventHandler(this.EntityListWindow_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dwEntityList)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
