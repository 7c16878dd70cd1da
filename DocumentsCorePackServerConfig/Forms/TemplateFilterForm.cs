/*
 * Lets the user choose, for each entity checked in a source grid, one integer or string attribute
 * to act as its template group filter field. On load, it reads the stored
 * "AdditionalOpenTemplateFilter" values, builds one grid row per checked entity, and fills a combo
 * of attribute labels, preselecting any stored choice. The two dictionaries filled during load are
 * what saving uses to turn a chosen label back into an attribute schema name. On OK, each chosen
 * attribute is written as "SchemaName|PrimaryId|AttributeSchemaName", and any key that existed at
 * open and was not written again is deleted.
 */
namespace DocumentsCorePackServerConfig.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using ALVORIA.ConfigurationManagement;
    using ALVORIA.CrmDataProvider.Helper;
    using DocumentsCorePackServerConfig.Classes;

    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Messages;
    using Microsoft.Xrm.Sdk.Query;
    using Microsoft.Xrm.Sdk.Metadata;
    using AppContext = DocumentsCorePackServerConfig.AppContext;

    public class TemplateFilterForm : Form
    {
        #region Designer
        private System.ComponentModel.IContainer components = null;
        private Panel panel1;
        private Panel panel2;
        private Button btnSaveAll;
        private Button btnCancelAll;
        private DataGridView dwEntityList;
        private DataGridViewTextBoxColumn clmEntityName;
        private DataGridViewComboBoxColumn clmFieldName;
        private DataGridViewTextBoxColumn clmEntitySchemaName;
        private InfoListItem infoListItem1;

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
            DataGridViewCellStyle alternatingStyle = new DataGridViewCellStyle();
            this.panel1 = new Panel();
            this.btnSaveAll = new Button();
            this.btnCancelAll = new Button();
            this.panel2 = new Panel();
            this.dwEntityList = new DataGridView();
            this.clmEntityName = new DataGridViewTextBoxColumn();
            this.clmFieldName = new DataGridViewComboBoxColumn();
            this.clmEntitySchemaName = new DataGridViewTextBoxColumn();
            this.infoListItem1 = new InfoListItem();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((ISupportInitialize)this.dwEntityList).BeginInit();
            this.SuspendLayout();
            // panel1
            this.panel1.BackColor = Color.FromArgb(231, 239, 249);
            this.panel1.Controls.Add(this.btnSaveAll);
            this.panel1.Controls.Add(this.btnCancelAll);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 511);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(569, 55);
            this.panel1.TabIndex = 1;
            // btnSaveAll
            this.btnSaveAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSaveAll.BackColor = Color.Transparent;
            this.btnSaveAll.Location = new Point(401, 16);
            this.btnSaveAll.Name = "btnSaveAll";
            this.btnSaveAll.Size = new Size(75, 23);
            this.btnSaveAll.TabIndex = 36;
            this.btnSaveAll.Text = "OK";
            this.btnSaveAll.UseVisualStyleBackColor = false;
            this.btnSaveAll.Click += new EventHandler(this.OnbtnSaveAll_Click);
            // btnCancelAll
            this.btnCancelAll.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCancelAll.BackColor = Color.Transparent;
            this.btnCancelAll.Location = new Point(482, 16);
            this.btnCancelAll.Name = "btnCancelAll";
            this.btnCancelAll.Size = new Size(75, 23);
            this.btnCancelAll.TabIndex = 37;
            this.btnCancelAll.Text = "Cancel";
            this.btnCancelAll.UseVisualStyleBackColor = false;
            this.btnCancelAll.Click += new EventHandler(this.OnbtnCancelAll_Click);
            // panel2
            this.panel2.BackColor = Color.FromArgb(231, 239, 249);
            this.panel2.Controls.Add(this.dwEntityList);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.ForeColor = SystemColors.ControlText;
            this.panel2.Location = new Point(0, 62);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new Padding(50, 15, 50, 15);
            this.panel2.Size = new Size(569, 449);
            this.panel2.TabIndex = 2;
            // dwEntityList
            this.dwEntityList.AllowUserToAddRows = false;
            this.dwEntityList.AllowUserToDeleteRows = false;
            this.dwEntityList.AllowUserToResizeColumns = false;
            this.dwEntityList.AllowUserToResizeRows = false;
            alternatingStyle.BackColor = Color.WhiteSmoke;
            this.dwEntityList.AlternatingRowsDefaultCellStyle = alternatingStyle;
            this.dwEntityList.Columns.AddRange(new DataGridViewColumn[] {
                this.clmEntityName,
                this.clmFieldName,
                this.clmEntitySchemaName});
            this.dwEntityList.Dock = DockStyle.Fill;
            this.dwEntityList.EditMode = DataGridViewEditMode.EditOnEnter;
            this.dwEntityList.Location = new Point(50, 15);
            this.dwEntityList.MultiSelect = false;
            this.dwEntityList.Name = "dwEntityList";
            this.dwEntityList.RowHeadersVisible = false;
            this.dwEntityList.ScrollBars = ScrollBars.Vertical;
            this.dwEntityList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dwEntityList.ShowCellErrors = false;
            this.dwEntityList.ShowCellToolTips = false;
            this.dwEntityList.ShowEditingIcon = false;
            this.dwEntityList.ShowRowErrors = false;
            this.dwEntityList.Size = new Size(469, 419);
            this.dwEntityList.TabIndex = 2;
            this.dwEntityList.CellBeginEdit += new DataGridViewCellCancelEventHandler(this.dwEntityList_CellBeginEdit);
            this.dwEntityList.CellEndEdit += new DataGridViewCellEventHandler(this.OndwDestinations_CellValueChanged);
            // clmEntityName
            this.clmEntityName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.clmEntityName.FillWeight = 60F;
            this.clmEntityName.HeaderText = "Entityname";
            this.clmEntityName.Name = "clmEntityName";
            this.clmEntityName.ReadOnly = true;
            // clmFieldName
            this.clmFieldName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.clmFieldName.FillWeight = 40F;
            this.clmFieldName.HeaderText = "Template Group Filter Field";
            this.clmFieldName.Name = "clmFieldName";
            this.clmFieldName.Resizable = DataGridViewTriState.True;
            this.clmFieldName.SortMode = DataGridViewColumnSortMode.Automatic;
            // clmEntitySchemaName
            this.clmEntitySchemaName.HeaderText = "SchemaName";
            this.clmEntitySchemaName.Name = "clmEntitySchemaName";
            this.clmEntitySchemaName.Visible = false;
            // infoListItem1
            this.infoListItem1.BackColor = Color.White;
            this.infoListItem1.InfoText = "With this form, you can link attributes of specififc entities to the group field of the DCP templates entity";
            this.infoListItem1.Dock = DockStyle.Top;
            this.infoListItem1.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.infoListItem1.Title = "Welcome to the advanced group filtering for templates";
            this.infoListItem1.IsWarning = false;
            this.infoListItem1.LinkText = "Click here for Blog article";
            this.infoListItem1.LinkUrl = "http://blog.vendor.example/post/2012/12/13/Advanced-Template-Group-Filtering.aspx ";
            this.infoListItem1.ShowLink = true;
            this.infoListItem1.Location = new Point(0, 0);
            this.infoListItem1.Name = "infoListItem1";
            this.infoListItem1.ShowCloseButton = false;
            this.infoListItem1.Size = new Size(569, 62);
            this.infoListItem1.TabIndex = 0;
            this.infoListItem1.Image = null;
            // TemplateFilterForm
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(569, 566);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.infoListItem1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "FrmAdvTemplateFilter";
            this.Text = "Advanced template filtering";
            this.Load += new EventHandler(this.Form_Load);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((ISupportInitialize)this.dwEntityList).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Rows of this grid must have a boolean "clmSelect" column, an EntityMetadata in Tag, and
        /// the entity name and schema name at the same column indices as this form's first and
        /// third columns.
        /// </summary>
        public DataGridView Source { get; set; }
        #endregion

        #region Variables
        /// <summary>
        /// Read once, when the form is constructed; saving uses this snapshot to find keys that are
        /// no longer wanted.
        /// </summary>
        private List<string> templateFilterKeys = AppContext.Instance.PropertyServer.GetKeys("AdditionalOpenTemplateFilter*");
        /// <summary>
        /// Keyed by lowercased entity schema name when filled, but looked up by lowercased logical
        /// name when saving, so the two names must agree apart from case.
        /// </summary>
        private Dictionary<string,AttributeMetadata[]> entityAttributes = new Dictionary<string,AttributeMetadata[]>();
        /// <summary>
        /// Maps entity logical name, then attribute label, to the item whose DataValue is the
        /// attribute schema name; saving uses it to turn the label in a cell back into a schema
        /// name.
        /// </summary>
        private Dictionary<string, Dictionary<string, ComboBoxItem>> attributeItems = new Dictionary<string, Dictionary<string, ComboBoxItem>>();
        #endregion

        // The contructor is not allowed empty, therefor we made it private
        private TemplateFilterForm()
        {
            this.InitializeComponent();
        }

        // Standard Constructor
        public TemplateFilterForm(DataGridView inSource)
            : this()
        {
            this.Source = inSource;
            // The empty handler suppresses the grid's default error dialog, for example when a
            // cell value is not in its combo list.
            dwEntityList.DataError += this.OndwList_DataError;
        }

        // This Sub-Event is called when trying to load wrong values into the datasource
        private void OndwList_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        // This function gets the entities from the connections and fills them into the designated fields
        private void loadDestinations()
        {
            Dictionary<string, string> loadedSettings = new Dictionary<string, string>();
            foreach (string val in templateFilterKeys)
            {
                string fieldValue = AppContext.Instance.PropertyServer.GetValue(val);
                // For example, "Account|accountid|new_group" splits into three parts and gives
                // loadedSettings["account"] = "new_group".
                string[] fieldValue2 = fieldValue.Split('|');
                // A stored value with fewer than two '|' separators preselects nothing, and of two
                // values for one entity the later one is taken.
                if (fieldValue2.Length > 2)
                    loadedSettings[fieldValue2[0].ToLower()] = fieldValue2[2];
            }

            foreach (DataGridViewRow r in Source.Rows)
            {
                // Only rows whose select cell holds true are copied; a null value counts as
                // unchecked.
                if (r.Cells[r.DataGridView.Columns["clmSelect"].Index].Value != null && (bool)r.Cells[r.DataGridView.Columns["clmSelect"].Index].Value == true)
                {
                    int i = 0;
                  // Each row is inserted at index 0 and then filled through index i = 0, so
                  // checked entities A then B appear as B, A.
                  this.dwEntityList.Rows.Insert(0, 1);
                    this.dwEntityList.Rows[i].Cells[this.clmEntityName.Index].Value = r.Cells[this.clmEntityName.Index].Value;
                    this.dwEntityList.Rows[i].Cells[clmEntitySchemaName.Index].Value = r.Cells[this.clmEntitySchemaName.Index].Value;
                    // The EntityMetadata in Tag is cast back later, both when matching stored
                    // settings and when saving.
                    this.dwEntityList.Rows[i].Tag = r.Tag;
                    DataGridViewComboBoxCell comboBoxCell = (DataGridViewComboBoxCell)this.dwEntityList.Rows[i].Cells[this.clmFieldName.Index];
                    var attr = EntityMetadataExtension.AttributesOnDemand(AppContext.Instance.CrmMetaData[r.Cells[this.clmEntitySchemaName.Index].Value.ToString().ToLower()], AppContext.Instance.CrmMetaData, EntityFilters.All);
                    // An entity schema name selected twice keeps one entry.
                    entityAttributes[r.Cells[this.clmEntitySchemaName.Index].Value.ToString().ToLower()] = attr;
                    ComboBoxItem selectedItem = null;
                    List<string> comboboxitems = new List<string>();
                    foreach (AttributeMetadata meta in attr)
                    {
                        // Only integer and string attributes are offered as filter fields.
                        if (meta.AttributeType == AttributeTypeCode.Integer || meta.AttributeType == AttributeTypeCode.String)
                        {
                            try
                            {
                                // A null DisplayName throws here and the empty catch skips that
                                // attribute; a second attribute with the same label makes the
                                // dictionary Add throw before the label is added to the list, so
                                // each label appears once.
                                if (meta.DisplayName.UserLocalizedLabel != null)
                                {
                                    if (!attributeItems.ContainsKey(meta.EntityLogicalName))
                                    {
                                        attributeItems.Add(meta.EntityLogicalName, new Dictionary<string, ComboBoxItem>());
                                    }
                                    ComboBoxItem cbxItem = new ComboBoxItem(meta.DisplayName.UserLocalizedLabel.Label, meta.SchemaName);
                                    cbxItem.Tag = meta;
                                    attributeItems[meta.EntityLogicalName].Add(meta.DisplayName.UserLocalizedLabel.Label, cbxItem);
                                    comboboxitems.Add(meta.DisplayName.UserLocalizedLabel.Label);

                                    // Stored and current schema names are compared in lowercase on
                                    // both sides, so a difference in case still preselects the
                                    // stored attribute.
                                    if (loadedSettings.ContainsKey(((EntityMetadata)r.Tag).SchemaName.ToLower()))
                                    {
                                        if (meta.SchemaName.ToLower() == loadedSettings[((EntityMetadata)r.Tag).SchemaName.ToLower()].ToLower())
                                        {
                                            selectedItem = cbxItem;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Sorting happens before "(no selection)" is inserted, so that entry always
                    // stays first.
                    comboboxitems.Sort();
                    var si = new ComboBoxItem("(no selection)", "(no selection)");
                    if (selectedItem == null)
                    {
                        selectedItem = si;
                    }
                    comboboxitems.Insert(0, "(no selection)");

                    // The cell is bound to label strings, so its Value is a label, and saving maps
                    // it back through attributeItems.
                    comboBoxCell.DataSource = comboboxitems;
                    if (selectedItem != null)
                    {
                        comboBoxCell.Value = selectedItem.DisplayName;
                    }
                }
            }
        }

        // Close the configuration form and do not save the changes
        private void OnbtnCancelAll_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        // Save and close the configuration form.
        private void OnbtnSaveAll_Click(object sender, EventArgs e)
        {
            // Collects the lowercased keys written in this save, so that stale keys can be told
            // apart from them.
            List<string> newEntries = new List<string>();
            foreach (DataGridViewRow r in this.dwEntityList.Rows)
            {
                DataGridViewComboBoxCell comboboxitem = (DataGridViewComboBoxCell)r.Cells[this.clmFieldName.Index];
                // Rows left at "(no selection)" are not written, so an existing key for them is
                // removed by the loop below.
                if (comboboxitem.Value != null && comboboxitem.Value.ToString().ToLower() != "(no selection)")
                {
                    // Starts from PrimaryIdAttribute and takes the matching attribute's SchemaName
                    // to get its casing, for example "accountid" becoming "AccountId".
                    string realvalue = ((EntityMetadata)r.Tag).PrimaryIdAttribute;
                    foreach (AttributeMetadata meta in entityAttributes[((EntityMetadata)r.Tag).LogicalName.ToLower()])
                    {
                        if (meta.SchemaName.ToLower() == ((EntityMetadata)r.Tag).PrimaryIdAttribute.ToLower())
                        {
                            realvalue = meta.SchemaName;
                        }
                    }
                    // Produces, for example, "Account|AccountId|", and the attribute schema name
                    // is appended to it below.
                    string val = ((EntityMetadata)r.Tag).SchemaName + "|" + realvalue + "|";
                    string logicalname = ((EntityMetadata)r.Tag).LogicalName;
                    // If no attribute items were collected for the entity, the value is stored
                    // ending in "|", which load reads as an empty third part.
                    if (attributeItems.ContainsKey(logicalname))
                    {
                        val += attributeItems[logicalname][comboboxitem.Value.ToString()].DataValue;
                    }
                    // The key is written with the logical name but recorded with the schema name;
                    // the delete loop compares in lowercase, so the two must agree apart from
                    // case.
                    AppContext.Instance.PropertyServer.SetValue("AdditionalOpenTemplateFilter" + ((EntityMetadata)r.Tag).LogicalName, val);
                    newEntries.Add(("AdditionalOpenTemplateFilter" + ((EntityMetadata)r.Tag).SchemaName).ToLower());
                }
            }
            // Every key found when the form opened and not written again is removed, for example
            // one for an entity now set to "(no selection)".
            foreach (string val in templateFilterKeys)
            {
                if (!newEntries.Contains(val.ToLower()))
                {
                    AppContext.Instance.PropertyServer.DeleteValue(val);
                }
            }
            this.Close();
        }

        // This Eventhandler is called as the form is loaded - it displays the templatetypes and the already choosen
        private void Form_Load(object sender, EventArgs e)
        {
            // Any load failure is swallowed; because the cursor reset sits after the try, it runs
            // in either case.
            try
            {
                this.Cursor = Cursors.WaitCursor;
                if (this.Source != null)
                {
                    this.loadDestinations();
                }
            }
            catch
            {
            }
            this.Cursor = Cursors.Default;
        }

        // This function is being called when the user ends editing a cell in the grid (not needed)
        private void OndwDestinations_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        // This function is used when a user starts to edit a cell
        // Called as a datagridcell is changed to editmode
        // Used to make it easier for the user to edit values inside the datagrids
        // eg. user only has to click once in the cell to change the value
        // instead of clicking twice (once to select the row, twice to start the edit mode) now only once needed
        private void dwEntityList_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            try
            {
                // Row index -1 is the column header row.
                if (e.RowIndex < 0)
                {
                    return;
                }
                if (e.ColumnIndex != clmFieldName.Index)
                {
                    return;
                }
                // The combo editing control is made after this event, so its list is opened once
                // the grid shows it; one click then chooses a value.
                this.BeginInvoke(new MethodInvoker(delegate
                {
                    // By the time the delegate runs, the editing control may be null or not a
                    // combo box, which is why it is cast with "as" and checked.
                    ComboBox cBox = this.dwEntityList.EditingControl as ComboBox;
                    if (cBox != null)
                        cBox.DroppedDown = true;
                }));
            }
            catch
            {
            }
        }
    }
}
