/*
 * Shows a modal list of templates that failed to import, with one row per dictionary entry holding
 * a fixed error icon, the path and the message. The constructor stores the dictionary,
 * InitializeComponent builds the read-only grid, and Load adds the rows. The single OK button
 * closes the dialog with DialogResult.OK.
 */
namespace DocumentsCorePackServerConfig.Forms
{
    using DocumentsCorePackServerConfig;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Read-only dialog listing templates that failed to import. Each key is shown as the template
    /// path and each value as its error text.
    /// </summary>
    public class TemplateImportFailedDialog : Form
    {
        private IContainer components;
        private DataGridView dataGridView1;
        private Button button1;
        private DataGridViewTextBoxColumn TemplatePath;
        private DataGridViewTextBoxColumn Error;
        private DataGridViewImageColumn dataGridViewImageColumn1;
        private DataGridViewImageColumn ErrorImage;
        private Dictionary<string, string> failedTemplates;

        /// <summary>
        /// The dictionary is stored by reference, so entries changed before the form loads still
        /// appear in the grid.
        /// </summary>
        public TemplateImportFailedDialog(Dictionary<string, string> failedTemplates)
        {
            this.FailedTemplates = failedTemplates;
            this.InitializeComponent();
        }

        /// <summary>
        /// Rows are filled on Load, so the dictionary has to be passed in before the form is shown.
        /// An empty dictionary leaves the grid empty.
        /// </summary>
        private void TemplateImportFailedDialog_Load(object sender, EventArgs e)
        {
            foreach (KeyValuePair<string, string> pair in this.FailedTemplates)
            {
                // The array order must match the column order in InitializeComponent: image, then
                // path, then error.
                this.dataGridView1.Rows.Add(new object[] { Images.less_24, pair.Key, pair.Value });
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid's columns are ErrorImage, TemplatePath and Error, in that order. The grid is
        /// anchored on all four sides so it grows with the form, while OK stays in the bottom-right
        /// corner.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataGridView1 = new DataGridView();
            this.button1 = new Button();
            this.dataGridViewImageColumn1 = new DataGridViewImageColumn();
            this.ErrorImage = new DataGridViewImageColumn();
            this.TemplatePath = new DataGridViewTextBoxColumn();
            this.Error = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)this.dataGridView1).BeginInit();
            base.SuspendLayout();
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] { this.ErrorImage, this.TemplatePath, this.Error });
            this.dataGridView1.Location = new Point(12, 12);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.ShowEditingIcon = false;
            this.dataGridView1.Size = new Size(534, 232);
            this.dataGridView1.TabIndex = 0;
            this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Location = new Point(446, 250);
            this.button1.Name = "button1";
            this.button1.Size = new Size(100, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.dataGridViewImageColumn1.HeaderText = "";
            this.dataGridViewImageColumn1.Image = Images.document_close_16;
            this.dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
            this.dataGridViewImageColumn1.ReadOnly = true;
            this.dataGridViewImageColumn1.Width = 20;
            this.ErrorImage.HeaderText = "";
            this.ErrorImage.Name = "ErrorImage";
            this.ErrorImage.ReadOnly = true;
            this.ErrorImage.Width = 30;
            this.TemplatePath.HeaderText = "Template Path";
            this.TemplatePath.Name = "TemplatePath";
            this.TemplatePath.ReadOnly = true;
            this.TemplatePath.Width = 311;
            this.Error.HeaderText = "Error";
            this.Error.Name = "Error";
            this.Error.ReadOnly = true;
            this.Error.Width = 150;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(559, 284);
            base.ControlBox = false;
            base.Controls.Add(this.button1);
            base.Controls.Add(this.dataGridView1);
            base.Name = "TemplateImportFailedDialog";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Template Import Failed";
            base.Load += new EventHandler(this.TemplateImportFailedDialog_Load);
            ((ISupportInitialize)this.dataGridView1).EndInit();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Only the constructor sets it, through the private setter.
        /// </summary>
        public Dictionary<string, string> FailedTemplates
        {
            get
            {
                return this.failedTemplates;
            }
            private set
            {
                this.failedTemplates = value;
            }
        }
    }
}
