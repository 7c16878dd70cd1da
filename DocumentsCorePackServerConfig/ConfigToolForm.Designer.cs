partial class ConfigToolForm
{
    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.Panel panel1;
	
	private System.Windows.Forms.Panel panel3;
	private System.Windows.Forms.Panel panel4;
	private System.Windows.Forms.GroupBox groupBox1;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.GroupBox groupBox2;
	private System.Windows.Forms.GroupBox groupBox3;
	private System.Windows.Forms.Panel panel6;
	private System.Windows.Forms.CheckBox cbUseDefaultFetch;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigToolForm));
		this.panel1 = new System.Windows.Forms.Panel();
        this.panel3 = new System.Windows.Forms.Panel();
		this.panel4 = new System.Windows.Forms.Panel();
		this.btLoadLatestLineItemCount = new System.Windows.Forms.Button();
		this.btSaveToXML = new System.Windows.Forms.Button();
		this.btCancel = new System.Windows.Forms.Button();
		this.btEditFetchXML = new System.Windows.Forms.Button();
		this.btAddFetchXML = new System.Windows.Forms.Button();
		this.btDeleteFetchXML = new System.Windows.Forms.Button();
		this.lbFetchXML = new System.Windows.Forms.ListBox();
		this.groupBox2 = new System.Windows.Forms.GroupBox();
		this.btImportOldFetches = new System.Windows.Forms.Button();
		this.label2 = new System.Windows.Forms.Label();
		this.groupBox3 = new System.Windows.Forms.GroupBox();
		this.btDeleteNaviItem = new System.Windows.Forms.Button();
		this.btAddNaviItem = new System.Windows.Forms.Button();
		this.btRenameNaviItem = new System.Windows.Forms.Button();
        this.lbNaviItem = new System.Windows.Forms.ListBox();
        this.groupBox1 = new System.Windows.Forms.GroupBox();
		this.panel6 = new System.Windows.Forms.Panel();
		this.cbUseDefaultFetch = new System.Windows.Forms.CheckBox();
		this.lbSettingsEntity = new System.Windows.Forms.Label();
		this.cbSettingsEntities = new System.Windows.Forms.ComboBox();
		this.label1 = new System.Windows.Forms.Label();
		this.tbSettingsEntityFetchXML = new System.Windows.Forms.TextBox();
		this.panel1.SuspendLayout();
		this.panel3.SuspendLayout();
		this.panel4.SuspendLayout();
		this.groupBox2.SuspendLayout();
		this.groupBox3.SuspendLayout();
		this.groupBox1.SuspendLayout();
		this.panel6.SuspendLayout();
		this.SuspendLayout();
		// 
		// panel1
		// 
		this.panel1.Controls.Add(this.groupBox3);
		this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
		this.panel1.Location = new System.Drawing.Point(0, 0);
		this.panel1.Name = "panel1";
		this.panel1.Padding = new System.Windows.Forms.Padding(10);
		this.panel1.Size = new System.Drawing.Size(340, 633);
		this.panel1.TabIndex = 13;
		// 
		// groupBox3
		// 
		this.groupBox3.Controls.Add(this.btLoadLatestLineItemCount);
		this.groupBox3.Controls.Add(this.btDeleteNaviItem);
		this.groupBox3.Controls.Add(this.btAddNaviItem);
		this.groupBox3.Controls.Add(this.btRenameNaviItem);
		this.groupBox3.Controls.Add(this.lbNaviItem);
		this.groupBox3.Location = new System.Drawing.Point(13, 16);
		this.groupBox3.Name = "groupBox3";
		this.groupBox3.Size = new System.Drawing.Size(321, 610);
		this.groupBox3.TabIndex = 17;
		this.groupBox3.TabStop = false;
		this.groupBox3.Text = "Nav Items (Menu-Entries)";
		// 
		// btLoadLatestLineItemCount
		// 
		this.btLoadLatestLineItemCount.Location = new System.Drawing.Point(6, 583);
		this.btLoadLatestLineItemCount.Name = "btLoadLatestLineItemCount";
		this.btLoadLatestLineItemCount.Size = new System.Drawing.Size(308, 23);
		this.btLoadLatestLineItemCount.TabIndex = 31;
		this.btLoadLatestLineItemCount.Text = "Overwrite with default fetches";
		this.btLoadLatestLineItemCount.UseVisualStyleBackColor = true;
		this.btLoadLatestLineItemCount.Click += new System.EventHandler(this.btLoadLatestLineItemCount_Click);
		// 
		// btDeleteNaviItem
		// 
		this.btDeleteNaviItem.Location = new System.Drawing.Point(218, 554);
		this.btDeleteNaviItem.Name = "btDeleteNaviItem";
		this.btDeleteNaviItem.Size = new System.Drawing.Size(96, 23);
		this.btDeleteNaviItem.TabIndex = 25;
		this.btDeleteNaviItem.Text = "Delete";
		this.btDeleteNaviItem.UseVisualStyleBackColor = true;
		this.btDeleteNaviItem.Click += new System.EventHandler(this.btDeleteNaviItem_Click);
		// 
		// btAddNaviItem
		// 
		this.btAddNaviItem.Location = new System.Drawing.Point(6, 554);
		this.btAddNaviItem.Name = "btAddNaviItem";
		this.btAddNaviItem.Size = new System.Drawing.Size(92, 23);
		this.btAddNaviItem.TabIndex = 24;
		this.btAddNaviItem.Text = "Add";
		this.btAddNaviItem.UseVisualStyleBackColor = true;
		this.btAddNaviItem.Click += new System.EventHandler(this.btAddNaviItem_Click);
		// 
		// btRenameNaviItem
		// 
		this.btRenameNaviItem.Location = new System.Drawing.Point(111, 554);
		this.btRenameNaviItem.Name = "btRenameNaviItem";
		this.btRenameNaviItem.Size = new System.Drawing.Size(91, 23);
		this.btRenameNaviItem.TabIndex = 26;
		this.btRenameNaviItem.Text = "Rename";
		this.btRenameNaviItem.UseVisualStyleBackColor = true;
		this.btRenameNaviItem.Click += new System.EventHandler(this.btRenameNaviItem_Click);
		// 
		// lbNaviItem
		// 
		this.lbNaviItem.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
					| System.Windows.Forms.AnchorStyles.Left)
					| System.Windows.Forms.AnchorStyles.Right)));
		this.lbNaviItem.FormattingEnabled = true;
		this.lbNaviItem.Location = new System.Drawing.Point(6, 23);
		this.lbNaviItem.Margin = new System.Windows.Forms.Padding(3, 3, 3, 20);
		this.lbNaviItem.Name = "lbNaviItem";
		this.lbNaviItem.Size = new System.Drawing.Size(309, 498);
		this.lbNaviItem.TabIndex = 16;
		this.lbNaviItem.SelectedIndexChanged += new System.EventHandler(this.lbNaviItem_SelectedIndexChanged);
		// 
		// panel3
		// 
		this.panel3.Controls.Add(this.groupBox1);
		this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
		this.panel3.Location = new System.Drawing.Point(340, 0);
		this.panel3.Margin = new System.Windows.Forms.Padding(0);
		this.panel3.Name = "panel3";
		this.panel3.Padding = new System.Windows.Forms.Padding(13);
		this.panel3.Size = new System.Drawing.Size(544, 266);
		this.panel3.TabIndex = 14;
		// 
		// groupBox1
		// 
		this.groupBox1.Controls.Add(this.label1);
		this.groupBox1.Controls.Add(this.panel6);
		this.groupBox1.Controls.Add(this.tbSettingsEntityFetchXML);
		this.groupBox1.Location = new System.Drawing.Point(9, 16);
		this.groupBox1.Name = "groupBox1";
		this.groupBox1.Size = new System.Drawing.Size(523, 234);
		this.groupBox1.TabIndex = 17;
		this.groupBox1.TabStop = false;
		this.groupBox1.Text = "Default Fetch";
		// 
		// panel6
		// 
		this.panel6.Controls.Add(this.cbUseDefaultFetch);
		this.panel6.Controls.Add(this.lbSettingsEntity);
		this.panel6.Controls.Add(this.cbSettingsEntities);
		this.panel6.Location = new System.Drawing.Point(6, 22);
		this.panel6.Margin = new System.Windows.Forms.Padding(0);
		this.panel6.Name = "panel6";
		this.panel6.Size = new System.Drawing.Size(511, 58);
		this.panel6.TabIndex = 18;
		// 
		// cbUseDefaultFetch
		// 
		this.cbUseDefaultFetch.AutoSize = true;
		this.cbUseDefaultFetch.Location = new System.Drawing.Point(224, 24);
		this.cbUseDefaultFetch.Name = "cbUseDefaultFetch";
		this.cbUseDefaultFetch.Size = new System.Drawing.Size(138, 17);
		this.cbUseDefaultFetch.TabIndex = 16;
		this.cbUseDefaultFetch.Text = "Don\'t use Default Fetch";
		this.cbUseDefaultFetch.UseVisualStyleBackColor = true;
		this.cbUseDefaultFetch.CheckedChanged += new System.EventHandler(this.UseDefaultFetchChanged);
		// 
		// lbSettingsEntity
		// 
		this.lbSettingsEntity.AutoSize = true;
		this.lbSettingsEntity.Location = new System.Drawing.Point(3, 1);
		this.lbSettingsEntity.Name = "lbSettingsEntity";
		this.lbSettingsEntity.Size = new System.Drawing.Size(74, 13);
		this.lbSettingsEntity.TabIndex = 15;
		this.lbSettingsEntity.Text = "Settings-Entity";
		// 
		// cbSettingsEntities
		// 
		this.cbSettingsEntities.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cbSettingsEntities.Enabled = false;
		this.cbSettingsEntities.FormattingEnabled = true;
		this.cbSettingsEntities.Location = new System.Drawing.Point(3, 20);
		this.cbSettingsEntities.Name = "cbSettingsEntities";
		this.cbSettingsEntities.Size = new System.Drawing.Size(197, 21);
		this.cbSettingsEntities.TabIndex = 14;
		this.cbSettingsEntities.SelectedIndexChanged += new System.EventHandler(this.cbSettingsEntities_SelectedIndexChanged);
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(6, 80);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(129, 13);
		this.label1.TabIndex = 17;
		this.label1.Text = "Settings-Entity Fetch-XML";
		// 
		// tbSettingsEntityFetchXML
		// 
		this.tbSettingsEntityFetchXML.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
					| System.Windows.Forms.AnchorStyles.Left)
					| System.Windows.Forms.AnchorStyles.Right)));
		this.tbSettingsEntityFetchXML.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		this.tbSettingsEntityFetchXML.Location = new System.Drawing.Point(9, 99);
		this.tbSettingsEntityFetchXML.Multiline = true;
		this.tbSettingsEntityFetchXML.Name = "tbSettingsEntityFetchXML";
		this.tbSettingsEntityFetchXML.ReadOnly = true;
		this.tbSettingsEntityFetchXML.Size = new System.Drawing.Size(508, 129);
		this.tbSettingsEntityFetchXML.TabIndex = 16;
		// 
		// panel4
		// 
		this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
					| System.Windows.Forms.AnchorStyles.Left)
					| System.Windows.Forms.AnchorStyles.Right)));
		this.panel4.Controls.Add(this.btCancel);
		this.panel4.Controls.Add(this.btSaveToXML);
		this.panel4.Controls.Add(this.btImportOldFetches);
		this.panel4.Controls.Add(this.label2);
		this.panel4.Controls.Add(this.groupBox2);
		this.panel4.Location = new System.Drawing.Point(340, 269);
		this.panel4.Name = "panel4";
		this.panel4.Padding = new System.Windows.Forms.Padding(13);
		this.panel4.Size = new System.Drawing.Size(1028, 357);
		this.panel4.TabIndex = 15;
		// 
		// btCancel
		// 
		this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.btCancel.Location = new System.Drawing.Point(388, 301);
		this.btCancel.Name = "btCancel";
		this.btCancel.Size = new System.Drawing.Size(97, 23);
		this.btCancel.TabIndex = 31;
		this.btCancel.Text = "Close";
		this.btCancel.UseVisualStyleBackColor = true;
		this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
		// 
		// btSaveToXML
		// 
		this.btSaveToXML.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.btSaveToXML.Location = new System.Drawing.Point(283, 301);
		this.btSaveToXML.Name = "btSaveToXML";
		this.btSaveToXML.Size = new System.Drawing.Size(99, 23);
		this.btSaveToXML.TabIndex = 30;
		this.btSaveToXML.Text = "Save *";
		this.btSaveToXML.UseVisualStyleBackColor = true;
		this.btSaveToXML.Click += new System.EventHandler(this.btSaveToXML_Click);
		// 
		// btImportOldFetches
		// 
		this.btImportOldFetches.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.btImportOldFetches.Location = new System.Drawing.Point(165, 301);
		this.btImportOldFetches.Name = "btImportOldFetches";
		this.btImportOldFetches.Size = new System.Drawing.Size(112, 23);
		this.btImportOldFetches.TabIndex = 29;
		this.btImportOldFetches.Text = "Import fetches";
		this.btImportOldFetches.UseVisualStyleBackColor = true;
		this.btImportOldFetches.Click += new System.EventHandler(this.btImportOldFetches_Click);
		// 
		// label2
		// 
		this.label2.AutoSize = true;
		this.label2.Location = new System.Drawing.Point(285, 330);
		this.label2.Name = "label2";
		this.label2.Size = new System.Drawing.Size(97, 13);
		this.label2.TabIndex = 28;
		this.label2.Text = "* works just in time!";
		// 
        // groupBox2
		// 
		this.groupBox2.Controls.Add(this.lbFetchXML);
		this.groupBox2.Controls.Add(this.btDeleteFetchXML);
		this.groupBox2.Controls.Add(this.btEditFetchXML);
		this.groupBox2.Controls.Add(this.btAddFetchXML);
		this.groupBox2.Location = new System.Drawing.Point(9, 12);
		this.groupBox2.Name = "groupBox2";
		this.groupBox2.Size = new System.Drawing.Size(523, 283);
		this.groupBox2.TabIndex = 16;
		this.groupBox2.TabStop = false;
		this.groupBox2.Text = "Additional Fetches";
		// 
		// lbFetchXML
		// 
		this.lbFetchXML.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
					| System.Windows.Forms.AnchorStyles.Left)
					| System.Windows.Forms.AnchorStyles.Right)));
		this.lbFetchXML.FormattingEnabled = true;
		this.lbFetchXML.Location = new System.Drawing.Point(12, 30);
		this.lbFetchXML.Name = "lbFetchXML";
		this.lbFetchXML.Size = new System.Drawing.Size(380, 238);
		this.lbFetchXML.TabIndex = 16;
		this.lbFetchXML.DoubleClick += new System.EventHandler(this.lbFetchXML_DoubleClick);
		// 
		// btDeleteFetchXML
		// 
		this.btDeleteFetchXML.Location = new System.Drawing.Point(425, 111);
		this.btDeleteFetchXML.Margin = new System.Windows.Forms.Padding(30);
		this.btDeleteFetchXML.Name = "btDeleteFetchXML";
		this.btDeleteFetchXML.Size = new System.Drawing.Size(92, 23);
		this.btDeleteFetchXML.TabIndex = 17;
		this.btDeleteFetchXML.Text = "Delete";
		this.btDeleteFetchXML.UseVisualStyleBackColor = true;
		this.btDeleteFetchXML.Click += new System.EventHandler(this.btDeleteFetchXML_Click);
		// 
		// btEditFetchXML
		// 
		this.btEditFetchXML.Location = new System.Drawing.Point(425, 69);
		this.btEditFetchXML.Name = "btEditFetchXML";
		this.btEditFetchXML.Size = new System.Drawing.Size(92, 23);
		this.btEditFetchXML.TabIndex = 19;
		this.btEditFetchXML.Text = "Edit";
		this.btEditFetchXML.UseVisualStyleBackColor = true;
		this.btEditFetchXML.Click += new System.EventHandler(this.btEditFetchXML_Click);
		// 
		// btAddFetchXML
		// 
		this.btAddFetchXML.Location = new System.Drawing.Point(425, 30);
		this.btAddFetchXML.Name = "btAddFetchXML";
		this.btAddFetchXML.Size = new System.Drawing.Size(92, 23);
		this.btAddFetchXML.TabIndex = 18;
		this.btAddFetchXML.Text = "Add";
		this.btAddFetchXML.UseVisualStyleBackColor = true;
		this.btAddFetchXML.Click += new System.EventHandler(this.btAddFetchXML_Click);
		// 
		// ConfigToolForm
		// 
        this.BackColor = System.Drawing.SystemColors.Control;
		this.ClientSize = new System.Drawing.Size(884, 633);
		this.Controls.Add(this.panel4);
        this.Controls.Add(this.panel3);
		this.Controls.Add(this.panel1);
		this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "ConfigToolForm";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "LineItemCount-Configuration Tool";
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainConfigForm_FormClosing);
		this.panel1.ResumeLayout(false);
		this.groupBox3.ResumeLayout(false);
        this.panel3.ResumeLayout(false);
		this.groupBox1.ResumeLayout(false);
		this.groupBox1.PerformLayout();
		this.panel6.ResumeLayout(false);
		this.panel6.PerformLayout();
		this.panel4.ResumeLayout(false);
		this.panel4.PerformLayout();
		this.groupBox2.ResumeLayout(false);
		this.ResumeLayout(false);
	}

	private System.Windows.Forms.ListBox lbFetchXML;
	private System.Windows.Forms.Button btDeleteFetchXML;
	private System.Windows.Forms.Button btEditFetchXML;
	private System.Windows.Forms.Button btAddFetchXML;
	private System.Windows.Forms.Button btDeleteNaviItem;
	private System.Windows.Forms.Button btAddNaviItem;
	private System.Windows.Forms.Button btRenameNaviItem;
	private System.Windows.Forms.ListBox lbNaviItem;
	private System.Windows.Forms.TextBox tbSettingsEntityFetchXML;
	private System.Windows.Forms.Label lbSettingsEntity;
	private System.Windows.Forms.ComboBox cbSettingsEntities;
	private System.Windows.Forms.Button btImportOldFetches;
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.Button btSaveToXML;
	private System.Windows.Forms.Button btCancel;
    private System.Windows.Forms.Button btLoadLatestLineItemCount;
    #endregion
}
