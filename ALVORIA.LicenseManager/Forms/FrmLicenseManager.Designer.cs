namespace ALVORIA.LicenseManager.Forms
{
    partial class FrmLicenseManager
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support. The fields, Dispose and components are in
        /// FrmLicenseManager.cs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlPicture = new System.Windows.Forms.Panel();
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel11 = new System.Windows.Forms.Panel();
            this.btnClose = new System.Windows.Forms.Button();
            this.rpbInstalledProducts = new Telerik.WinControls.UI.RadPanelBar();
            this.groupRegistered = new Telerik.WinControls.UI.RadPanelBarGroupElement();
            this.pbSel = new System.Windows.Forms.PictureBox();
            this.pbHigh = new System.Windows.Forms.PictureBox();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.pnlFullLicContainer = new System.Windows.Forms.Panel();
            this.pnlLicenseInfoContainer = new System.Windows.Forms.Panel();
            this.lblHeaderSystemLicense = new System.Windows.Forms.Label();
            this.panel7 = new System.Windows.Forms.Panel();
            this.btnOpenLicFile = new System.Windows.Forms.Button();
            this.btnEditDevices = new System.Windows.Forms.Button();
            this.pnlLoader = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.pnlPicture.SuspendLayout();
            this.panel11.SuspendLayout();
            this.rpbInstalledProducts.SuspendLayout();
            this.pnlFullLicContainer.SuspendLayout();
            this.panel7.SuspendLayout();
            this.pnlLoader.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(153)))));
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.pnlPicture);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(820, 64);
            // 
            // pnlPicture
            // 
            this.pnlPicture.Controls.Add(this.pbLogo);
            this.pnlPicture.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlPicture.Name = "pnlPicture";
            this.pnlPicture.Size = new System.Drawing.Size(64, 64);
            // 
            // pbLogo
            // 
            this.pbLogo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 16F);
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            this.label1.Text = "License Manager";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel11
            // 
            this.panel11.Controls.Add(this.btnClose);
            this.panel11.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(820, 40);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(708, 6);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(104, 28);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // rpbInstalledProducts
            // 
            this.rpbInstalledProducts.Controls.Add(this.groupRegistered);
            this.rpbInstalledProducts.Dock = System.Windows.Forms.DockStyle.Left;
            this.rpbInstalledProducts.Name = "rpbInstalledProducts";
            this.rpbInstalledProducts.Size = new System.Drawing.Size(212, 456);
            // 
            // groupRegistered
            // 
            this.groupRegistered.ContentPanel.Controls.Add(this.pbSel);
            this.groupRegistered.ContentPanel.Controls.Add(this.pbHigh);
            this.groupRegistered.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupRegistered.Name = "groupRegistered";
            this.groupRegistered.Text = "Installed products";
            // 
            // pbSel
            // 
            this.pbSel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(153)))));
            this.pbSel.Name = "pbSel";
            this.pbSel.Size = new System.Drawing.Size(4, 24);
            this.pbSel.Visible = false;
            // 
            // pbHigh
            // 
            this.pbHigh.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(102)))), ((int)(((byte)(153)))));
            this.pbHigh.Name = "pbHigh";
            this.pbHigh.Size = new System.Drawing.Size(8, 8);
            this.pbHigh.Visible = false;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            // 
            // pnlFullLicContainer
            // 
            this.pnlFullLicContainer.Controls.Add(this.pnlLicenseInfoContainer);
            this.pnlFullLicContainer.Controls.Add(this.lblHeaderSystemLicense);
            this.pnlFullLicContainer.Controls.Add(this.panel7);
            this.pnlFullLicContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFullLicContainer.Name = "pnlFullLicContainer";
            // 
            // pnlLicenseInfoContainer
            // 
            this.pnlLicenseInfoContainer.AutoScroll = true;
            this.pnlLicenseInfoContainer.BackColor = System.Drawing.Color.White;
            this.pnlLicenseInfoContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLicenseInfoContainer.Name = "pnlLicenseInfoContainer";
            // 
            // lblHeaderSystemLicense
            // 
            this.lblHeaderSystemLicense.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblHeaderSystemLicense.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblHeaderSystemLicense.Name = "lblHeaderSystemLicense";
            this.lblHeaderSystemLicense.Size = new System.Drawing.Size(608, 30);
            this.lblHeaderSystemLicense.Text = "Current system information";
            this.lblHeaderSystemLicense.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.btnOpenLicFile);
            this.panel7.Controls.Add(this.btnEditDevices);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(608, 40);
            // 
            // btnOpenLicFile
            // 
            this.btnOpenLicFile.Location = new System.Drawing.Point(8, 6);
            this.btnOpenLicFile.Name = "btnOpenLicFile";
            this.btnOpenLicFile.Size = new System.Drawing.Size(140, 28);
            this.btnOpenLicFile.Text = "Open license file";
            this.btnOpenLicFile.Click += new System.EventHandler(this.btnOpenLicFile_Click);
            // 
            // btnEditDevices
            // 
            this.btnEditDevices.Location = new System.Drawing.Point(156, 6);
            this.btnEditDevices.Name = "btnEditDevices";
            this.btnEditDevices.Size = new System.Drawing.Size(104, 28);
            this.btnEditDevices.Text = "Edit devices";
            this.btnEditDevices.Visible = false;
            this.btnEditDevices.Click += new System.EventHandler(this.btnEditDevices_Click);
            // 
            // pnlLoader
            // 
            this.pnlLoader.BackColor = System.Drawing.Color.White;
            this.pnlLoader.Controls.Add(this.progressBar1);
            this.pnlLoader.Controls.Add(this.label3);
            this.pnlLoader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlLoader.Name = "pnlLoader";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(20, 180);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(560, 24);
            this.label3.Text = "Loading products ...";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(20, 210);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(560, 20);
            // 
            // FrmLicenseManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(820, 560);
            this.Controls.Add(this.pnlFullLicContainer);
            this.Controls.Add(this.pnlLoader);
            this.Controls.Add(this.rpbInstalledProducts);
            this.Controls.Add(this.panel11);
            this.Controls.Add(this.panel1);
            this.Name = "FrmLicenseManager";
            this.Text = "License Manager";
            this.Load += new System.EventHandler(this.FrmLicenseManager_Load);
            this.Closed += new System.EventHandler(this.FrmLicenseManager_Closed);
            this.SizeChanged += new System.EventHandler(this.FrmLicenseManager_SizeChanged);
            this.panel1.ResumeLayout(false);
            this.pnlPicture.ResumeLayout(false);
            this.panel11.ResumeLayout(false);
            this.rpbInstalledProducts.ResumeLayout(false);
            this.pnlFullLicContainer.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.pnlLoader.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
