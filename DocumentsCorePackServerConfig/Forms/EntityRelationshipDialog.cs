/*
 * Dialog that lists customizable CRM entities in a grid, each with a chosen lookup relation or
 * "(default)". Before showing it, callers fill EntityNames with entities to hide and may set
 * Relations. Load builds the rows from Relations. Cell clicks open a lookup picker or reset a row.
 * OK writes each row back into Relations.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ALVORIA.CrmDataProvider;
using Microsoft.Xrm.Sdk.Metadata;
using DocumentsCorePackServerConfig.Classes;

namespace DocumentsCorePackServerConfig.Forms
{
    public partial class EntityRelationshipDialog : Form
    {
        /// <summary>
        /// Logical names listed here get no row, so the list has effect only if filled before the
        /// form loads.
        /// </summary>
        private List<string> excludedEntities = new List<string>();
        public List<string> EntityNames { get { return excludedEntities; } }

        /// <summary>
        /// Maps an entity's logical name to the display name of its chosen lookup. It is read on
        /// load and updated in place on OK.
        /// </summary>
        private AdvancedDictionary<string, string> dbRelations = new AdvancedDictionary<string, string>();
        public AdvancedDictionary<string, string> Relations { get { return dbRelations; } set { dbRelations = value; } }


        public EntityRelationshipDialog()
        {
            InitializeComponent();
        }

        private void EntityListWindow_Load(object sender, EventArgs e)
        {
            try
            {
                if (DebugFlags.IsDebugEnabled()) ManagedConnection.Instance.DebugMsg("elw load");

                if (DebugFlags.IsDebugEnabled()) ManagedConnection.Instance.DebugMsg("open crm access");
                foreach (var x in AppContext.Instance.MetadataDocument.CustomizeableEntities)
                {
                    if (excludedEntities.Contains(x.LogicalName))
                        continue;
                    
                    // The localized label is the visible row name, so entities without one are
                    // left out.
                    if (x.DisplayName == null || x.DisplayName.UserLocalizedLabel == null)
                        continue;

                    // Each row is inserted at the top, which reverses metadata order. The sort
                    // after the loop puts the rows in alphabetical order by display name.
                    int newRow = 0;
                    dwEntityList.Rows.Insert(newRow, 1);
                    dwEntityList.Rows[newRow].Cells[clmEntityName.Index].Value = x.DisplayName.UserLocalizedLabel.Label;
                    dwEntityList.Rows[newRow].Cells[clmEntitySchemaName.Index].Value = x.LogicalName;
                    dwEntityList.Rows[newRow].Cells[clmResetButton.Index].Value = "X";
                    dwEntityList.Rows[newRow].Cells[clmSelectRelationButton.Index].Value = "Select Relation";
                    // "(default)" is also the marker that BtOk_Click treats as having no relation.
                    if (Relations.ContainsKey(x.LogicalName))
                    {
                        dwEntityList.Rows[newRow].Cells[clmSelectedRelation.Index].Value = Relations[x.LogicalName];
                    }
                    else
                        dwEntityList.Rows[newRow].Cells[clmSelectedRelation.Index].Value = "(default)";
                }
                dwEntityList.Sort(this.clmEntityName, System.ComponentModel.ListSortDirection.Ascending);

            }
            catch (Exception ex)
            {
                // Rows added before the failure stay in the grid.
                if (DebugFlags.IsDebugEnabled()) ManagedConnection.Instance.DebugMsg("error loading elw: " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                MessageBox.Show(this, ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The button's DialogResult is OK, so the dialog closes after this handler runs. Entities
        /// with no row are never visited, so their existing entries in Relations are left
        /// unchanged.
        /// </summary>
        private void BtOk_Click(object sender, EventArgs e)
        {
            if (DebugFlags.IsDebugEnabled()) ManagedConnection.Instance.DebugMsg("btOk_click start elw spssiteentityrelation");
            foreach (DataGridViewRow row in dwEntityList.Rows)
            {
                string entitySchemaName= row.Cells[clmEntitySchemaName.Index].Value.ToString();
                string relation = row.Cells[clmSelectedRelation.Index].Value.ToString();
                // For example, a row reset to "(default)" removes that entity's key. Any other
                // text is stored under its logical name.
                if (relation == "(default)")
                {
                    Relations.Remove(entitySchemaName);
                }
                else
                {
                    Relations.Add(entitySchemaName, relation, true);
                }
            }
           

        }
        private void DwEntityList_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks report row index -1.
            if (e.RowIndex < 0)
                return;
            if (e.ColumnIndex == this.clmSelectRelationButton.Index)
            {
                // The picker's Cancel leaves the previous value. On OK the cell takes the lookup's
                // display name, and that is what ends up in Relations.
                VRelationWindow relationsWindow = new VRelationWindow(dwEntityList.Rows[e.RowIndex].Cells[clmEntitySchemaName.Index].Value.ToString());
                relationsWindow.Text = "Select Lookup for " + dwEntityList.Rows[e.RowIndex].Cells[clmEntityName.Index].Value.ToString();
                if (relationsWindow.ShowDialog(this) == DialogResult.OK)
                {
                    dwEntityList.Rows[e.RowIndex].Cells[this.clmSelectedRelation.Index].Value = relationsWindow.SelectedLookupDisplayName;
                }
            }
           
            // Resetting changes only the grid. The Relations entry is removed only when OK is
            // pressed.
            if (e.ColumnIndex == this.clmResetButton.Index)
            {
                dwEntityList.Rows[e.RowIndex].Cells[this.clmSelectedRelation.Index].Value = "(default)";
            }
        }
    }
}
