/*
 * Edits a list of extra ribbon buttons in a grid, with one row per button holding the entity,
 * label, library and function. The caller fills ButtonConfigs before showing the form. On Load the
 * entity combo is filled with the customizable entities' logical names, and each pair is copied
 * into a row whose Tag keeps the button's UniqueId. OK clears the list and rebuilds it from the
 * grid, so ButtonConfigs holds the edits only after OK, and Cancel leaves it untouched.
 * GetButtonsForEntity filters such a list by its entity key.
 */
namespace DocumentsCorePackServerConfig.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using DocumentsCorePackServerConfig.Classes;
    using Microsoft.Xrm.Sdk.Metadata;
    using AppContext = DocumentsCorePackServerConfig.AppContext;

    /// <summary>
    /// The additional ribbon buttons: per entity a label and the JavaScript library and function
    /// it calls. OK writes the grid into ButtonConfigs.
    /// </summary>
    public class AdvancedButtonForm : Form
    {
        /// <summary>
        /// Keyed by entity logical name, and one key may repeat once per button, which is why this
        /// is a list of pairs and not a dictionary.
        /// </summary>
        private readonly AdvancedList<KeyValuePair<string, AdvancedButtonSettings2>> buttonConfigs = new AdvancedList<KeyValuePair<string, AdvancedButtonSettings2>>();
        private readonly DataGridView grid = new DataGridView();
        private readonly DataGridViewComboBoxColumn entityColumn = new DataGridViewComboBoxColumn { HeaderText = "Entity", Width = 150 };

        public AdvancedButtonForm()
        {
            Text = "Advanced buttons";
            ClientSize = new Size(640, 360);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            grid.Location = new Point(8, 8);
            grid.Size = new Size(624, 308);
            grid.Columns.Add(entityColumn);
            grid.Columns.Add("label", "Label");
            grid.Columns.Add("library", "Library");
            grid.Columns.Add("function", "Function");
            Button ok = new Button { Text = "OK", Location = new Point(464, 326), DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", Location = new Point(552, 326), DialogResult = DialogResult.Cancel };
            ok.Click += OnOkClick;
            Controls.Add(grid);
            Controls.Add(ok);
            Controls.Add(cancel);
            // Rows are filled on Load and not here, so the caller can populate ButtonConfigs
            // between construction and showing the form.
            Load += OnLoad;
        }

        /// <summary>
        /// The same instance for the form's whole life: the caller fills it before showing and
        /// reads it after OK.
        /// </summary>
        public AdvancedList<KeyValuePair<string, AdvancedButtonSettings2>> ButtonConfigs
        {
            get { return buttonConfigs; }
        }

        /// <summary>
        /// The buttons of one entity.
        /// </summary>
        public static List<KeyValuePair<string, AdvancedButtonSettings2>> GetButtonsForEntity(string entity, AdvancedList<KeyValuePair<string, AdvancedButtonSettings2>> buttons)
        {
            // The == comparison is ordinal and case-sensitive, and an entity with no buttons gives
            // an empty list.
            return buttons.FindAll(delegate (KeyValuePair<string, AdvancedButtonSettings2> button) { return button.Key == entity; });
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // Combo items are added before any row, because each row's entity cell is set from
            // button.Key just below.
            foreach (EntityMetadata entity in AppContext.Instance.CrmMetadata.CustomizeableEntities)
                entityColumn.Items.Add(entity.LogicalName);
            foreach (KeyValuePair<string, AdvancedButtonSettings2> button in buttonConfigs)
            {
                int row = grid.Rows.Add(button.Key, button.Value.ButtonName, button.Value.JsLibrary, button.Value.JsFunction);
                // The Tag carries UniqueId through editing so that OK can hand it to the rebuilt
                // settings; rows the user adds have no Tag.
                grid.Rows[row].Tag = button.Value.UniqueId;
            }
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            // Rebuilds from scratch, so rows deleted in the grid drop out of the list and grid
            // order becomes list order.
            buttonConfigs.Clear();
            foreach (DataGridViewRow row in grid.Rows)
            {
                // Skips the placeholder row and rows with no entity chosen; empty label, library
                // or function cells still pass through as null strings.
                if (row.IsNewRow || row.Cells[0].Value == null)
                    continue;
                AdvancedButtonSettings2 button = new AdvancedButtonSettings2((string)row.Cells[1].Value, (string)row.Cells[2].Value, (string)row.Cells[3].Value, (string)row.Tag);
                buttonConfigs.Add(new KeyValuePair<string, AdvancedButtonSettings2>((string)row.Cells[0].Value, button));
            }
        }
    }
}
