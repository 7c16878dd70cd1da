/*
 * A dialog for editing, per CRM entity, a list of subfolder names held in a working list of
 * EntitySubfolderSetting objects. The caller assigns Subfolders, shows the form and reads
 * Subfolders back after OK. Choosing an entity in the combo box finds that entity's setting and
 * binds its folder names to the list box. Add, Rename and Remove each change the working list and
 * then run the selection handler again, which rebinds the list box and sets which buttons are
 * enabled.
 */
namespace DocumentsCorePackServerConfig.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DocumentsCorePackServerConfig.Classes;
    using ALVORIA.ConfigurationManagement;
    using ALVORIA.CrmDataProvider.Helper;
    using AppContext = DocumentsCorePackServerConfig.AppContext;

    /// <summary>
    /// OK and Cancel have a DialogResult set in the designer code, so clicking either one closes
    /// the dialog with that result and needs no handler.
    /// </summary>
    internal class SubfolderConfigForm : Form
    {
        #region Designer
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private ComboBox cbxEntities;
        private ListBox lbxFolders;
        private Button btnAdd;
        private Button btnRemove;
        private Button btnOk;
        private Button btnCancel;
        private Button btnRename;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.cbxEntities = new ComboBox();
            this.lbxFolders = new ListBox();
            this.btnAdd = new Button();
            this.btnRemove = new Button();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.btnRename = new Button();
            this.SuspendLayout();
            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(244, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select the entity and then configure the subfolders";
            // cbxEntities
            this.cbxEntities.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxEntities.FormattingEnabled = true;
            this.cbxEntities.Location = new Point(15, 35);
            this.cbxEntities.Name = "cbxEntities";
            this.cbxEntities.Size = new Size(259, 21);
            this.cbxEntities.TabIndex = 1;
            this.cbxEntities.SelectedIndexChanged += new EventHandler(this.OnCbxEntities_SelectedIndexChanged);
            // lbxFolders
            this.lbxFolders.FormattingEnabled = true;
            this.lbxFolders.Location = new Point(15, 62);
            this.lbxFolders.Name = "lbxFolders";
            this.lbxFolders.Size = new Size(259, 108);
            this.lbxFolders.TabIndex = 2;
            // btnAdd
            this.btnAdd.Location = new Point(15, 176);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new Size(80, 23);
            this.btnAdd.TabIndex = 3;
            this.btnAdd.Text = "Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new EventHandler(this.OnBtnAdd_Click);
            // btnRemove
            this.btnRemove.Location = new Point(101, 176);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new Size(80, 23);
            this.btnRemove.TabIndex = 4;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new EventHandler(this.Onbtn_RemoveCLick);
            // btnOk
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(199, 225);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 5;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            // btnCancel
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(118, 225);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // btnRename
            this.btnRename.Location = new Point(187, 176);
            this.btnRename.Name = "btnRename";
            this.btnRename.Size = new Size(80, 23);
            this.btnRename.TabIndex = 7;
            this.btnRename.Text = "Rename";
            this.btnRename.UseVisualStyleBackColor = true;
            this.btnRename.Click += new EventHandler(this.Onbtn_Rename);
            // SubfolderConfigForm
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(286, 260);
            this.Controls.Add(this.btnRename);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.lbxFolders);
            this.Controls.Add(this.cbxEntities);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfSubfolders";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Configure Subfolders";
            this.TopMost = false;
            this.Load += new EventHandler(this.OnConfSubfolders_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The setter builds a new list from what Clone returns for each incoming setting, and the
        /// form's edits go to those objects; the getter returns the live working list.
        /// </summary>
        public AdvancedList<EntitySubfolderSetting> Subfolders 
        { 
            get 
            {
                return subfolders;
            } 
            set 
            {
                subfolders = new AdvancedList<EntitySubfolderSetting>();
                foreach (EntitySubfolderSetting s in value)
                {
                    subfolders.Add((EntitySubfolderSetting)s.Clone());
                }
            }
        }
        /// <summary>
        /// Starts empty, so if the setter is never called the form opens with no settings.
        /// </summary>
        private AdvancedList<EntitySubfolderSetting> subfolders = new AdvancedList<EntitySubfolderSetting>();
        #endregion

        public SubfolderConfigForm()
        {
            this.InitializeComponent();
        }


        // updates the entity display name values and sets the combobox data source for the display and value entries
        private void OnConfSubfolders_Load(object sender, EventArgs e)
        {
            // Each item pairs the display label with the logical name; the logical name is the key
            // that FindByEntityName looks up.
            foreach (Microsoft.Xrm.Sdk.Metadata.EntityMetadata metadata in AppContext.Instance.CrmMetaData.CustomizeableEntities)
            {
                // An entity without a user-localized display label is left out.
                if (metadata.DisplayName == null || metadata.DisplayName.UserLocalizedLabel == null)
                    continue;
                ComboBoxItem item = new ComboBoxItem(metadata.DisplayName.UserLocalizedLabel.Label, metadata.LogicalName);
                this.cbxEntities.Items.Add(item);
            }
            this.cbxEntities.DisplayMember = "DisplayName";
            this.cbxEntities.ValueMember = "DataValue";
        }

        // this function loads all existing values into the used fields and combobox
        private void OnCbxEntities_SelectedIndexChanged(object sender, EventArgs e)
        {
            // DataSource is cleared first because Items.Clear is not allowed while a DataSource is
            // bound; rebinding afterwards makes the list box show the edited list.
            this.lbxFolders.DataSource = null;
            this.lbxFolders.Items.Clear();
            // Both buttons start enabled and are turned off in the two cases where there is
            // nothing to act on: no setting for the entity, or an empty folder list.
            this.btnRemove.Enabled = true;
            this.btnRename.Enabled = true;

            EntitySubfolderSetting subfolderSetting = EntitySubfolderSetting.FindByEntityName(((ComboBoxItem)this.cbxEntities.SelectedItem).DataValue, subfolders);
            if (subfolderSetting != null)
            {
                this.lbxFolders.DataSource = subfolderSetting.SubfolderList;
                if (subfolderSetting.SubfolderList.Count > 0)
                {
                    // Selecting the first entry gives Remove and Rename a non-null SelectedValue
                    // to work with.
                    this.lbxFolders.SelectedIndex = 0;
                }
                else
                {
                    this.btnRemove.Enabled = false;
                    this.btnRename.Enabled = false;
                }
            }
            else
            {
                this.btnRemove.Enabled = false;
                this.btnRename.Enabled = false;
            }
        }

        // this function opens the childform to allow adding a new subfolder
        private void OnBtnAdd_Click(object sender, EventArgs e)
        {
            // Without a selected entity there is no key to store a folder under.
            if (this.cbxEntities.SelectedItem == null)
            {
                return;
            }
            ConfSubfoldersAddFolder uw = new ConfSubfoldersAddFolder();
            DialogResult result = uw.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                EntitySubfolderSetting subfolderSetting = EntitySubfolderSetting.FindByEntityName(((ComboBoxItem)this.cbxEntities.SelectedItem).DataValue, subfolders);
                // The first folder for an entity creates its setting with a one-element list.
                if (subfolderSetting == null)
                {
                    List<string> li = new List<string>();
                    li.Add(uw.FolderName);
                    subfolderSetting = new EntitySubfolderSetting(((ComboBoxItem)this.cbxEntities.SelectedItem).DataValue, li);
                    subfolders.Add(subfolderSetting);
                }
                else
                {
                    // The name is appended as it is; if an equal name is already present, the list
                    // then holds both entries.
                    subfolderSetting.SubfolderList.Add(uw.FolderName);
                }
                // Calling the handler again rebinds the list box so that the new entry is shown.
                this.OnCbxEntities_SelectedIndexChanged(this.cbxEntities, new EventArgs());
            }
        }

        // this function allows the subfolder to be renamed
        private void Onbtn_Rename(object sender, EventArgs e)
        {
            // Because the list box is bound to plain strings with no ValueMember, SelectedValue is
            // the folder name itself.
            if (this.cbxEntities.SelectedItem == null || this.lbxFolders.SelectedValue == null)
            {
                return;
            }
            ConfSubfoldersAddFolder uw = new ConfSubfoldersAddFolder();
            string oldValue = this.lbxFolders.SelectedValue.ToString();
            // Prefills the dialog with the current name so the user edits it rather than retyping
            // it.
            uw.FolderName = oldValue;
            DialogResult result = uw.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                EntitySubfolderSetting subfolderSetting = EntitySubfolderSetting.FindByEntityName(((ComboBoxItem)this.cbxEntities.SelectedItem).DataValue, subfolders);
                if (subfolderSetting == null)
                {
                    List<string> li = new List<string>();
                    li.Add(uw.FolderName);
                    subfolderSetting = new EntitySubfolderSetting(((ComboBoxItem)this.cbxEntities.SelectedItem).DataValue, li);
                    subfolders.Add(subfolderSetting);
                }
                else
                {
                    // Every entry equal to the old name is replaced, not only the selected one;
                    // for example, renaming A to C in [A, B, A] gives [C, B, C].
                    for (int i = 0; i < subfolderSetting.SubfolderList.Count; i++)
                    {
                        if (subfolderSetting.SubfolderList[i] == oldValue)
                        {
                            subfolderSetting.SubfolderList[i] = uw.FolderName;
                        }
                    }
                }
                this.OnCbxEntities_SelectedIndexChanged(this.cbxEntities, new EventArgs());
            }
        }

        // this function allows the subfolder to be removed
        private void Onbtn_RemoveCLick(object sender, EventArgs e)
        {
            if (this.cbxEntities.SelectedItem == null || this.lbxFolders.SelectedValue == null)
            {
                return;
            }
            string selectedValue = this.lbxFolders.SelectedValue.ToString();
            EntitySubfolderSetting subfolderSetting = EntitySubfolderSetting.FindByEntityName(((ComboBoxItem)this.cbxEntities.SelectedItem).DataValue, subfolders);
            if (subfolderSetting != null)
            {
                // List.Remove removes only the first match: removing A from [A, B, A] leaves [B,
                // A].
                subfolderSetting.SubfolderList.Remove(selectedValue);
                // A setting whose list becomes empty is dropped completely, so the working list
                // never keeps an entity with no folders.
                if (subfolderSetting.SubfolderList.Count == 0)
                {
                    subfolders.Remove(subfolderSetting);
                }
                this.OnCbxEntities_SelectedIndexChanged(this.cbxEntities, new EventArgs());
            }
        }
    }
}
