namespace DocumentsCorePackServerConfig.Forms
{
    partial class EntityRelationshipDialog
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.DataGridView dwEntityList;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmEntityName;
        private System.Windows.Forms.DataGridViewButtonColumn clmSelectRelationButton;
        private System.Windows.Forms.DataGridViewButtonColumn clmResetButton;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmSelectedRelation;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmEntitySchemaName;

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Für die Designerunterstützung benötigte Methode - diese Methode
        /// mit dem Code-Editor nicht ändern.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dwEntityList = new System.Windows.Forms.DataGridView();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.clmEntityName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmSelectRelationButton = new System.Windows.Forms.DataGridViewButtonColumn();
            this.clmResetButton = new System.Windows.Forms.DataGridViewButtonColumn();
            this.clmSelectedRelation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmEntitySchemaName = new System.Windows.Forms.DataGridViewTextBoxColumn();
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
            this.clmSelectRelationButton,
            this.clmResetButton,
            this.clmSelectedRelation,
            this.clmEntitySchemaName});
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
            this.dwEntityList.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DwEntityList_CellClick);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(355, 376);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 4;
            this.btCancel.Text = "Cancel";
            // 
            // btOk
            // 
            this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOk.Location = new System.Drawing.Point(443, 376);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 3;
            this.btOk.Text = "OK";
            this.btOk.Click += new System.EventHandler(this.BtOk_Click);
            // 
            // clmEntityName
            // 
            this.clmEntityName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.clmEntityName.HeaderText = "Entity Name";
            this.clmEntityName.Name = "clmEntityName";
            this.clmEntityName.ReadOnly = true;
            // 
            // clmSelectRelationButton
            // 
            this.clmSelectRelationButton.HeaderText = "";
            this.clmSelectRelationButton.Name = "clmSelectRelationButton";
            // 
            // clmResetButton
            // 
            this.clmResetButton.HeaderText = "";
            this.clmResetButton.Name = "clmResetButton";
            this.clmResetButton.Width = 30;
            // 
            // clmSelectedRelation
            // 
            this.clmSelectedRelation.HeaderText = "";
            this.clmSelectedRelation.Name = "clmSelectedRelation";
            this.clmSelectedRelation.ReadOnly = true;
            this.clmSelectedRelation.Width = 150;
            // 
            // clmEntitySchemaName
            // 
            this.clmEntitySchemaName.HeaderText = "clmEntitySchemaName";
            this.clmEntitySchemaName.Name = "clmEntitySchemaName";
            this.clmEntitySchemaName.Visible = false;
            // 
            // EntityRelationshipDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(531, 413);
            this.ControlBox = false;
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.dwEntityList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "EntityListWindowSharePointSitesEntityRelations";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EntityListWindowDisplayAttribute";
            this.TopMost = false;
            this.Load += new System.EventHandler(this.EntityListWindow_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dwEntityList)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
