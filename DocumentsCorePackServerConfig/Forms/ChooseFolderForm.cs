/*
 * Folder-picking dialog with a tree view and two buttons. Select and Cancel have no click handlers
 * of their own; their DialogResult values, OK and Cancel, end ShowDialog and tell the caller which
 * one was pressed.
 */
using System.Windows.Forms;

namespace DocumentsCorePackServerConfig.Forms
{
	/// <summary>
	/// Fixed dialog with no control box, so it cannot be closed from the title bar. Shown centered
	/// and kept out of the taskbar.
	/// </summary>
	public class ChooseFolderForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView treeView1;
		private System.Windows.Forms.Button btSelect;
		private System.Windows.Forms.Button btCancel;
		private System.ComponentModel.Container components = null;

		public ChooseFolderForm()
		{
			InitializeComponent();
		}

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
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.btSelect = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.ImageIndex = -1;
			this.treeView1.Location = new System.Drawing.Point(8, 8);
			this.treeView1.Name = "treeView1";
			this.treeView1.SelectedImageIndex = -1;
			this.treeView1.Size = new System.Drawing.Size(288, 256);
			this.treeView1.TabIndex = 0;
			// 
			// btSelect
			// 
			this.btSelect.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btSelect.Location = new System.Drawing.Point(224, 272);
			this.btSelect.Name = "btSelect";
			this.btSelect.TabIndex = 1;
			this.btSelect.Text = "Select";
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(8, 272);
			this.btCancel.Name = "btCancel";
			this.btCancel.TabIndex = 2;
			this.btCancel.Text = "Cancel";
			// 
			// SpChooseFolder
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(306, 303);
			this.ControlBox = false;
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btSelect);
			this.Controls.Add(this.treeView1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.Name = "SpChooseFolder";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Choose Folder";
			this.TopMost = false;
			this.ResumeLayout(false);

		}
		#endregion
	}
}
