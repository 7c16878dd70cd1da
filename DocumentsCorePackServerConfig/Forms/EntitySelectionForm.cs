/*
 * Shows a checkbox grid of CRM entities taken from the shared metadata and lets the user mark each
 * one, in two or three states. Load builds the rows and restores each row's state from the three
 * result lists. OK walks every row and moves its logical name into the list that matches its
 * state. The properties hand out the same list objects the form keeps, so a caller can fill them
 * before showing the dialog and read them back afterwards. The constructor flags and
 * HighlightUnmanaged must be set before the form loads.
 */
namespace DocumentsCorePackServerConfig.Forms
{
    using DocumentsCorePackServerConfig.Classes;
    using Microsoft.Xrm.Sdk.Metadata;
    using ALVORIA.CrmDataProvider;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using AppContext = DocumentsCorePackServerConfig.AppContext;

    /// <summary>
    /// Dialog for marking CRM entities. Choices come back as logical names in three lists. The
    /// lists live as long as the form, so Load restores earlier choices and OK updates them.
    /// </summary>
    public class EntitySelectionForm : Form
    {
        /// <summary>
        /// When true, Load lists every entity from the metadata; when false, only the customizable
        /// ones. The parameterless constructor leaves it false.
        /// </summary>
        private bool allEntities;
        private System.ComponentModel.Container components;
        private DataGridView dwEntityList;
        private Button btCancel;
        private Button btOk;
        private DataGridViewTextBoxColumn clmEntityName;
        private DataGridViewCheckBoxColumn clmSelect;
        private DataGridViewTextBoxColumn clmEntitySchemaName;
        private Label lbManagedInfo;
        private LinkLabel lblLink;
        private bool showManagedWarning =false;
        /// <summary>
        /// Chooses between CheckState and bool cell values, and Load, OK and the column setting
        /// must all agree on it. Only the two-argument constructor sets it, so the other
        /// constructors give two-state mode.
        /// </summary>
        private bool threeState;
        /// <summary>
        /// Result lists keyed by logical name. Each one starts empty and no code here replaces it,
        /// so the property getters always return these same objects.
        /// </summary>
        private AdvancedList<string> list = new AdvancedList<string>();
        private AdvancedList<string> uncheckedList = new AdvancedList<string>();
        /// <summary>
        /// Gets names from OK only in three-state mode, because a two-state row never reaches the
        /// Indeterminate branch.
        /// </summary>
        private AdvancedList<string> indList = new AdvancedList<string>();
        public bool multiSelect;

        public EntitySelectionForm()
        {
            this.InitializeComponent();
        }

        public EntitySelectionForm(bool allEntities)
        {
            this.allEntities = allEntities;
            this.InitializeComponent();
        }

        public EntitySelectionForm(bool allEntities, bool threeState)
        {
            this.allEntities = allEntities;
            this.threeState = threeState;
            this.InitializeComponent();
            // Under Mono a click cycles a cell's three states only where the column is
            // three-state; otherwise it leaves a bool, which OK cannot read as a CheckState.
            this.clmSelect.ThreeState = threeState;
        }

        /// <summary>
        /// Each row's logical name ends up in exactly one of the three lists and is removed from
        /// the other two. Rows the user never touched are included too.
        /// </summary>
        private void btOk_click(object sender, EventArgs e)
        {
            // Trace messages go to the CRM connection only while add-in network debugging is on.
            if (DebugFlags.IsNetworkDebugCRMAddins())
            {
                ManagedConnection.Instance.DebugMsg("btOk_click start elwcheckboxes");
            }
            // AllowUserToAddRows is off, so the grid has no blank new-row whose schema cell would
            // be null here.
            foreach (DataGridViewRow row in this.dwEntityList.Rows)
            {
                // The hidden schema column holds the logical name, which is the key used in all
                // three lists.
                string item = row.Cells[this.clmEntitySchemaName.Index].Value.ToString();
                CheckState state = CheckState.Unchecked;
                bool isChecked = false;
                if (this.threeState)
                {
                    // A three-state cell formats to a CheckState, while a two-state cell formats
                    // to a bool. The cast has to follow how Load configured the cells.
                    state = (CheckState) row.Cells[this.clmSelect.Index].FormattedValue;
                }
                else
                {
                    isChecked = (bool) row.Cells[this.clmSelect.Index].FormattedValue;
                }
                // In two-state mode state stays Unchecked, so an unticked row goes to
                // UncheckedEntities.
                if ((isChecked || (state == CheckState.Checked)))
                {
                    // Removing the name from the other two lists keeps it in one list at a time.
                    // For example, if "account" sat in UncheckedEntities from an earlier OK and is
                    // now ticked, it moves to CheckedEntities and leaves UncheckedEntities.
                    this.list.Add(item);
                    this.uncheckedList.Remove(item);
                    this.indList.Remove(item);
                }
                else if(!isChecked && ((state == CheckState.Unchecked || (state == CheckState.Indeterminate))))
                {
                    if(state == CheckState.Unchecked)
                    {
                        this.uncheckedList.Add(item);
                        this.list.Remove(item);
                        this.indList.Remove(item);
                    }
                    else if(state == CheckState.Indeterminate)
                    {
                        this.indList.Add(item);
                        this.list.Remove(item);
                        this.uncheckedList.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Example: in two-state mode, with "contact" in CheckedEntities from an earlier OK, the
        /// contact row gets the value true, so reopening the form shows it ticked.
        /// </summary>
        private void EntitySelectionForm_Load(object sender, EventArgs e)
        {
            // HighlightUnmanaged has to be set before the form loads. Otherwise the hint and link
            // stay hidden and no rows are marked.
            if(!HighlightUnmanaged)
            {
                this.lblLink.Visible = false;
                this.lbManagedInfo.Visible = false;
            }

            try
            {
                if (DebugFlags.IsNetworkDebugCRMAddins())
                {
                    ManagedConnection.Instance.DebugMsg("elw load");
                }

                if (DebugFlags.IsNetworkDebugCRMAddins())
                {
                    ManagedConnection.Instance.DebugMsg("open crm access");
                }

                // With allEntities every entity is listed; otherwise only the customizable ones
                // are.
                var entities = new System.Collections.Generic.List<EntityMetadata>();
                if (this.allEntities)
                {
                    entities = AppContext.Instance.CrmMetadata.Entities;
                }
                else
                {
                    entities = AppContext.Instance.CrmMetadata.CustomizeableEntities;
                }

                foreach (var entity in entities)
                {
                    // Entities without a user-localized label get no row, so they never appear in
                    // any result list.
                    if (entity.DisplayName != null && entity.DisplayName.UserLocalizedLabel != null && entity.DisplayName.UserLocalizedLabel.Label != null)
                    {
                        int index = 0;
                        // Rows are inserted at the top and put in order by the sort after the
                        // loop.
                        this.dwEntityList.Rows.Insert(index, 1);
                        this.dwEntityList.Rows[index].Cells[this.clmEntityName.Index].Value = entity.DisplayName.UserLocalizedLabel.Label;
                        this.dwEntityList.Rows[index].Cells[this.clmEntitySchemaName.Index].Value = entity.LogicalName;

                        // Setting ThreeState on the cell as well makes its FormattedValue a
                        // CheckState, which the cast in OK relies on.
                        if (this.threeState)
                        {
                            (this.dwEntityList.Rows[index].Cells[this.clmSelect.Index] as DataGridViewCheckBoxCell).ThreeState = true;
                        }

                        // Unmanaged rows are locked, but OK still reads them with whatever state
                        // was restored.
                        if (entity.IsManaged.Value == false && HighlightUnmanaged == true)
                        {
                            this.dwEntityList.Rows[index].DefaultCellStyle.BackColor = Color.Crimson;
                            this.dwEntityList.Rows[index].DefaultCellStyle.ForeColor = Color.White;
                            this.dwEntityList.Rows[index].ReadOnly = true;
                        }

                        // Earlier choices are restored by logical name. An entity in none of the
                        // lists keeps the cell's default value.
                        if (this.list.Contains(entity.LogicalName))
                        {
                            if (this.threeState)
                            {
                                // Stored values are CheckState in three-state mode and bool
                                // otherwise, which matches the type OK casts to.
                                this.dwEntityList.Rows[index].Cells[this.clmSelect.Index].Value = CheckState.Checked;
                            }
                            else
                            {
                                this.dwEntityList.Rows[index].Cells[this.clmSelect.Index].Value = true;
                            }
                        }
                        else if (this.uncheckedList.Contains(entity.LogicalName))
                        {
                            if (this.threeState)
                            {
                                this.dwEntityList.Rows[index].Cells[this.clmSelect.Index].Value = CheckState.Unchecked;
                            }
                            else
                            {
                                this.dwEntityList.Rows[index].Cells[this.clmSelect.Index].Value = false;
                            }
                        }
                        else if(this.indList.Contains(entity.LogicalName))
                        {
                            this.dwEntityList.Rows[index].Cells[this.clmSelect.Index].Value = CheckState.Indeterminate;
                        }
                    }
                }

                // Sorting by display name replaces the reversed insertion order.
                this.dwEntityList.Sort(this.clmEntityName, ListSortDirection.Ascending);
            }
            catch (Exception exception)
            {
                if (DebugFlags.IsNetworkDebugCRMAddins())
                {
                    ManagedConnection.Instance.DebugMsg("error loading elw: " + exception.Message + Environment.NewLine + exception.StackTrace);
                }

                // On failure the rows added so far stay in the grid and the form stays open.
                MessageBox.Show(this, exception.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Runs when the hint link is clicked. The link is visible only when HighlightUnmanaged was
        /// true at load.
        /// </summary>
        private void llbtedprowcustomization_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the customization article through the shell's default handler.
            Process.Start("http://blogs.vendor.example/post.aspx?id=dbed5e8d-49cf-443e-a067-dbf3d29c935b");
        }

        /// <summary>
        /// Standard designer cleanup: the components container is disposed together with the form
        /// when it is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the grid with three columns: the read-only display name filling the width, the
        /// checkbox column, and the hidden logical-name column that Load and OK use as the key.
        /// Both buttons set DialogResult, so either one closes the modal dialog, but only OK runs
        /// btOk_click, so Cancel leaves the lists as they were. ControlBox is off, so the buttons
        /// are the way out.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            this.dwEntityList = new System.Windows.Forms.DataGridView();
            this.clmEntityName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.clmEntitySchemaName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.lbManagedInfo = new System.Windows.Forms.Label();
            this.lblLink = new System.Windows.Forms.LinkLabel();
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
            this.clmSelect,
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
            this.dwEntityList.Size = new System.Drawing.Size(392, 360);
            this.dwEntityList.TabIndex = 2;
            // 
            // clmEntityName
            // 
            this.clmEntityName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.clmEntityName.HeaderText = "Entity Name";
            this.clmEntityName.Name = "clmEntityName";
            this.clmEntityName.ReadOnly = true;
            // 
            // clmSelect
            // 
            this.clmSelect.HeaderText = "Select";
            this.clmSelect.Name = "clmSelect";
            this.clmSelect.Width = 60;
            // 
            // clmEntitySchemaName
            // 
            this.clmEntitySchemaName.HeaderText = "clmEntitySchemaName";
            this.clmEntitySchemaName.Name = "clmEntitySchemaName";
            this.clmEntitySchemaName.Visible = false;
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(232, 440);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 4;
            this.btCancel.Text = "Cancel";
            // 
            // btOk
            // 
            this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOk.Location = new System.Drawing.Point(320, 440);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 3;
            this.btOk.Text = "OK";
            this.btOk.Click += new System.EventHandler(this.btOk_click);
            // 
            // lbManagedInfo
            // 
            this.lbManagedInfo.AutoSize = true;
            this.lbManagedInfo.ForeColor = System.Drawing.Color.Crimson;
            this.lbManagedInfo.Location = new System.Drawing.Point(12, 381);
            this.lbManagedInfo.Name = "lbManagedInfo";
            this.lbManagedInfo.Size = new System.Drawing.Size(343, 26);
            this.lbManagedInfo.TabIndex = 5;
            this.lbManagedInfo.Text = "* Entities with a red background are unmanaged custom entities.\r\nThey either need" +
    " to be  configured manually or adapted as described at";
            // 
            // lblLink
            // 
            this.lblLink.AutoSize = true;
            this.lblLink.Location = new System.Drawing.Point(12, 416);
            this.lblLink.Name = "lblLink";
            this.lblLink.Size = new System.Drawing.Size(142, 13);
            this.lblLink.TabIndex = 6;
            this.lblLink.TabStop = true;
            this.lblLink.Text = "Blog article for Customization";
            this.lblLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llbtedprowcustomization_LinkClicked);
            // 
            // EntitySelectionForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(408, 477);
            this.ControlBox = false;
            this.Controls.Add(this.lblLink);
            this.Controls.Add(this.lbManagedInfo);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.dwEntityList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "EntityListWindowCheckboxes";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EntityListWindowCheckboxes";
            this.Load += new System.EventHandler(this.EntitySelectionForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dwEntityList)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Returns the live list, not a copy. After OK it holds the ticked rows plus any earlier
        /// names whose entity had no row in this grid.
        /// </summary>
        public AdvancedList<string> CheckedEntities
        {
            get
            {
                return this.list;
            }
        }

        /// <summary>
        /// In two-state mode every row left unticked ends up here on OK.
        /// </summary>
        public AdvancedList<string> UncheckedEntities
        {
            get
            {
                return this.uncheckedList;
            }
        }

        /// <summary>
        /// Stays empty in two-state mode unless the caller fills it.
        /// </summary>
        public AdvancedList<string> IndeterminateEntities
        {
            get
            {
                return this.indList;
            }
        }

        /// <summary>
        /// Controls both the visibility of the hint labels and the red, read-only marking of
        /// unmanaged entities.
        /// </summary>
        public bool HighlightUnmanaged
        {
            get
            {
                return this.showManagedWarning;
            }
            set
            {
                this.showManagedWarning = value;
            }
        }
    }
}
