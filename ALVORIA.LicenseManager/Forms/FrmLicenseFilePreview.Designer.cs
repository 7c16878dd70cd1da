using ALVORIA.ConfigurationManagement;

namespace ALVORIA.LicenseManager.Forms
{
    partial class FrmLicenseFilePreview
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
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

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmLicenseFilePreview));
            this.pnlLicenseInfo = new System.Windows.Forms.Panel();
            this.panel6 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.btnEditDevices = new System.Windows.Forms.Button();
            this.btnInstLicense = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.infoListItem1 = new InfoListItem();
            this.pnlLicenseInfo.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlLicenseInfo
            // 
            this.pnlLicenseInfo.Controls.Add(this.panel6);
            this.pnlLicenseInfo.Controls.Add(this.panel5);
            this.pnlLicenseInfo.Controls.Add(this.panel2);
            this.pnlLicenseInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLicenseInfo.Location = new System.Drawing.Point(0, 0);
            this.pnlLicenseInfo.Name = "pnlLicenseInfo";
            this.pnlLicenseInfo.Size = new System.Drawing.Size(596, 591);
            this.pnlLicenseInfo.TabIndex = 8;
            // 
            // panel6
            // 
            this.panel6.AutoScroll = true;
            this.panel6.BackColor = System.Drawing.Color.White;
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(0, 71);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(596, 485);
            this.panel6.TabIndex = 2;
            // 
            // panel5
            // 
            this.panel5.BackColor = System.Drawing.Color.White;
            this.panel5.Controls.Add(this.btnEditDevices);
            this.panel5.Controls.Add(this.btnInstLicense);
            this.panel5.Controls.Add(this.btnCancel);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel5.ForeColor = System.Drawing.Color.White;
            this.panel5.Location = new System.Drawing.Point(0, 556);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(596, 35);
            this.panel5.TabIndex = 1;
            // 
            // btnEditDevices
            // 
            this.btnEditDevices.BackColor = System.Drawing.Color.White;
            this.btnEditDevices.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnEditDevices.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.btnEditDevices.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnEditDevices.Location = new System.Drawing.Point(8, 3);
            this.btnEditDevices.Name = "btnEditDevices";
            this.btnEditDevices.Size = new System.Drawing.Size(104, 28);
            this.btnEditDevices.TabIndex = 26;
            this.btnEditDevices.Text = "Edit devices";
            this.btnEditDevices.UseVisualStyleBackColor = false;
            this.btnEditDevices.Visible = false;
            this.btnEditDevices.Click += new System.EventHandler(this.btnEditDevices_Click);
            // 
            // btnInstLicense
            // 
            this.btnInstLicense.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnInstLicense.BackColor = System.Drawing.Color.White;
            this.btnInstLicense.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnInstLicense.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.btnInstLicense.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnInstLicense.Location = new System.Drawing.Point(371, 3);
            this.btnInstLicense.Name = "btnInstLicense";
            this.btnInstLicense.Size = new System.Drawing.Size(104, 28);
            this.btnInstLicense.TabIndex = 25;
            this.btnInstLicense.Text = "Install this license";
            this.btnInstLicense.UseVisualStyleBackColor = false;
            this.btnInstLicense.Click += new System.EventHandler(this.btnInstLicense_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.Color.White;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.btnCancel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnCancel.Location = new System.Drawing.Point(483, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(104, 28);
            this.btnCancel.TabIndex = 24;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(153)))));
            this.panel2.Controls.Add(this.infoListItem1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.ForeColor = System.Drawing.Color.White;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(596, 71);
            this.panel2.TabIndex = 0;
            // 
            // infoListItem1
            // 
            this.infoListItem1.BackColor = System.Drawing.Color.White;
            this.infoListItem1.SetDescription("Allows you to verify license Validity");
            this.infoListItem1.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoListItem1.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.infoListItem1.ForeColor = System.Drawing.Color.Black;
            this.infoListItem1.SetHeader("License Preview");
            this.infoListItem1.SetShowHeader(true);
            this.infoListItem1.SetIsSelected(false);
            this.infoListItem1.SetLinkText("Klick");
            this.infoListItem1.SetLinkTarget(null);
            this.infoListItem1.SetShowLink(false);
            this.infoListItem1.Location = new System.Drawing.Point(0, 0);
            this.infoListItem1.Name = "infoListItem1";
            this.infoListItem1.SetShowImage(false);
            this.infoListItem1.Size = new System.Drawing.Size(596, 71);
            this.infoListItem1.TabIndex = 2;
            this.infoListItem1.SetItemData(null);
            // 
            // FrmLicenseFilePreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(596, 591);
            this.Controls.Add(this.pnlLicenseInfo);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmLicenseFilePreview";
            this.Text = "Preview file license";
            this.pnlLicenseInfo.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ALVORIA.CrmDataProvider.UserControls.ucLicenseInfo ucLicenseInfo1;
        private System.Windows.Forms.Panel pnlLicenseInfo;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnInstLicense;
        private System.Windows.Forms.Button btnEditDevices;
        private InfoListItem infoListItem1;









    }
}
