/*
 * Lets the user edit a Fetch-XML query and its fetch type as plain text; the caller sets FetchXML
 * and FetchType before showing the dialog and reads them back after OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider;

namespace DocumentsCorePackServerConfig.Forms
{
    public class FetchXmlDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbFetchXML;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbType;

        public FetchXmlDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the text box content exactly as typed, with no parsing, so an empty box gives an
        /// empty string.
        /// </summary>
        public string FetchXML
        {
            get
            {
                return this.tbFetchXML.Text;
            }
            set
            {
                this.tbFetchXML.Text = value;
            }
        }

        /// <summary>
        /// The type is free text from a single-line box; nothing here checks it against a set of
        /// known types.
        /// </summary>
        public string FetchType
        {
            get
            {
                return this.tbType.Text;
            }
            set
            {
                this.tbType.Text = value;
            }
        }
        
        private void btOK_Click(object sender, System.EventArgs e)
        {
            
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose( bool disposing )
        {
            // Only an explicit Dispose call (disposing true) releases the container, while the
            // base class is disposed in both cases.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. Der Inhalt
        /// der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tbFetchXML = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbType = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btOK
            // 
            this.btOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOK.Location = new System.Drawing.Point(14, 451);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(87, 23);
            this.btOK.TabIndex = 0;
            this.btOK.Text = "OK";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(135, 451);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(87, 23);
            this.btCancel.TabIndex = 1;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "Fetch-XML";
            // 
            // tbFetchXML
            // 
            this.tbFetchXML.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbFetchXML.Location = new System.Drawing.Point(14, 32);
            this.tbFetchXML.Multiline = true;
            this.tbFetchXML.Name = "tbFetchXML";
            this.tbFetchXML.Size = new System.Drawing.Size(618, 343);
            this.tbFetchXML.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 387);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(73, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "Fetch-Type";
            // 
            // tbType
            // 
            this.tbType.Location = new System.Drawing.Point(12, 406);
            this.tbType.Name = "tbType";
            this.tbType.Size = new System.Drawing.Size(100, 22);
            this.tbType.TabIndex = 4;
            // 
            // FetchXmlDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(647, 486);
            this.Controls.Add(this.tbType);
            this.Controls.Add(this.tbFetchXML);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOK);
            this.Font = new System.Drawing.Font("Arial", 9.75F);
            this.Name = "FetchItemDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Fetch-XML";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
