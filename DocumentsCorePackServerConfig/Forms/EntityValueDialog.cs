/*
 * Lets the user set one value per CRM entity in a grid, and keeps the chosen values in a
 * dictionary keyed by the entity's logical name. The base class builds the grid and fills it on
 * Load from the CRM metadata and the dictionary. A click on "..." calls the subclass's Pick, and a
 * click on "X" takes its Unset. Choices live only in each row's Tag until OK copies every row back
 * into the dictionary, so the caller must fill Values before showing the dialog and read it after
 * OK. Subclasses differ in which entities they list, how a value is picked and how it is shown.
 */
namespace DocumentsCorePackServerConfig.Forms
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DocumentsCorePackServerConfig.Classes;
    using Microsoft.Xrm.Sdk.Metadata;
    using AppContext = DocumentsCorePackServerConfig.AppContext;

    /// <summary>
    /// A grid of the CRM entities with one value each: "..." picks the value, "X" sets the entity
    /// back to "(default)" (no value). OK writes the grid into Values; Cancel leaves them as given.
    /// </summary>
    public abstract class EntityValueDialog<T> : Form where T : class
    {
        /// <summary>
        /// True lists every entity of the metadata, false only the customizable ones; FxFolderForm,
        /// EntitySiteNameDialog and EntityFolderForm always pass false.
        /// </summary>
        private readonly bool allEntities;
        /// <summary>
        /// Serves as both input and result: OnLoad reads it to show the current values, and
        /// OnOkClick rewrites it; Cancel leaves it as it was because cell clicks only change the
        /// row tags.
        /// </summary>
        private readonly AdvancedDictionary<string, T> values = new AdvancedDictionary<string, T>();
        private readonly DataGridView grid = new DataGridView();

        /// <summary>
        /// The handlers address cells by index, so the column order must stay: 0 display name, 1
        /// value text, 2 the "..." button, 3 the "X" button.
        /// </summary>
        protected EntityValueDialog(bool allEntities, string valueCaption)
        {
            this.allEntities = allEntities;
            ClientSize = new Size(640, 420);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            grid.Location = new Point(8, 8);
            grid.Size = new Size(624, 368);
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Entity", ReadOnly = true, Width = 200 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = valueCaption, ReadOnly = true, Width = 320 });
            grid.Columns.Add(new DataGridViewButtonColumn { HeaderText = "", Width = 50 });
            grid.Columns.Add(new DataGridViewButtonColumn { HeaderText = "", Width = 40 });
            grid.CellClick += OnCellClick;
            Button ok = new Button { Text = "OK", Location = new Point(464, 386), DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", Location = new Point(552, 386), DialogResult = DialogResult.Cancel };
            ok.Click += OnOkClick;
            Controls.Add(grid);
            Controls.Add(ok);
            Controls.Add(cancel);
            Load += OnLoad;
        }

        /// <summary>
        /// Each subclass exposes this same instance under its own property name.
        /// </summary>
        protected AdvancedDictionary<string, T> Values
        {
            get { return values; }
        }

        /// <summary>
        /// The value chosen for the entity, or null where the choice was cancelled.
        /// </summary>
        protected abstract T Pick(string entity, string displayName);

        /// <summary>
        /// Gives the column 1 text; it is only called for non-null values.
        /// </summary>
        protected virtual string Describe(T value)
        {
            return value.ToString();
        }

        /// <summary>
        /// What "X" leaves for the entity in Values; null takes the entity out.
        /// </summary>
        protected virtual T Unset
        {
            get { return null; }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            foreach (EntityMetadata entity in allEntities ? AppContext.Instance.CrmMetadata.Entities : AppContext.Instance.CrmMetadata.CustomizeableEntities)
            {
                // Entities without a user-localized display name get no row, so OK never changes
                // their entries in Values.
                if (entity.DisplayName == null || entity.DisplayName.UserLocalizedLabel == null)
                    continue;
                T value;
                // An entity missing from Values leaves value null, and the row shows "(default)".
                values.TryGetValue(entity.LogicalName, out value);
                int row = grid.Rows.Add(entity.DisplayName.UserLocalizedLabel.Label, value == null ? "(default)" : Describe(value), "...", "X");
                // The tag keeps the logical name and the pending value with the row, since the
                // sort below reorders rows and a row index no longer matches the metadata order.
                grid.Rows[row].Tag = new object[] { entity.LogicalName, value };
            }
            grid.Sort(grid.Columns[0], System.ComponentModel.ListSortDirection.Ascending);
        }

        private void OnCellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks (RowIndex -1) and clicks in the two text columns are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 2)
                return;
            DataGridViewRow row = grid.Rows[e.RowIndex];
            object[] entry = (object[])row.Tag;
            T value = e.ColumnIndex == 2 ? Pick((string)entry[0], (string)row.Cells[0].Value) : Unset;
            // A null from Pick means the picker was cancelled and leaves the row unchanged, while
            // "X" is always written even when Unset is null; with DisplayAttributeForm, for
            // example, "X" stores DEFAULT_VALUE_STRING, and the cell shows that string through
            // Describe rather than "(default)".
            if (value != null || e.ColumnIndex == 3)
            {
                entry[1] = value;
                row.Cells[1].Value = value == null ? "(default)" : Describe(value);
            }
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in grid.Rows)
            {
                object[] entry = (object[])row.Tag;
                // A null pending value removes the entity from Values; any other value is written
                // under its logical name, whether or not it changed.
                if (entry[1] == null)
                    values.Remove((string)entry[0]);
                else
                    values.Add((string)entry[0], (T)entry[1], true);
            }
        }
    }

    /// <summary>
    /// A File Explorer folder per entity.
    /// </summary>
    public class FxFolderForm : EntityValueDialog<string>
    {
        public FxFolderForm() : base(false, "Folder")
        {
        }

        public AdvancedDictionary<string, string> FxEntitySpecificFolders
        {
            get { return Values; }
        }

        protected override string Pick(string entity, string displayName)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog { Description = "Folder for " + displayName };
            // A cancelled folder browser gives null, which OnCellClick ignores, so the row keeps
            // its earlier folder.
            return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : null;
        }
    }

    /// <summary>
    /// An attribute per entity (e.g. the one whose value names a record's folder).
    /// </summary>
    public class DisplayAttributeForm : EntityValueDialog<string>
    {
        public DisplayAttributeForm(bool allEntities) : base(allEntities, "Attribute")
        {
        }

        public AdvancedDictionary<string, string> EntityAttributes
        {
            get { return Values; }
        }

        protected override string Pick(string entity, string displayName)
        {
            AttributeListForm dialog = new AttributeListForm(entity);
            dialog.Text = "Attribute of " + displayName;
            return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedValue : null;
        }

        /// <summary>
        /// "(default)" stays in EntityAttributes, so that the save deletes the stored attribute.
        /// </summary>
        protected override string Unset
        {
            get { return DocumentsCorePackServerConfig.Controller.SettingsController.DEFAULT_VALUE_STRING; }
        }
    }

    /// <summary>
    /// The attribute whose value names an entity's SharePoint sites.
    /// </summary>
    public class EntitySiteNameDialog : EntityValueDialog<string>
    {
        public EntitySiteNameDialog() : base(false, "Site name attribute")
        {
        }

        public AdvancedDictionary<string, string> SiteEntityName
        {
            get { return Values; }
        }

        protected override string Pick(string entity, string displayName)
        {
            AttributeListForm dialog = new AttributeListForm(entity);
            dialog.Text = "Site name of " + displayName;
            return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedValue : null;
        }
    }
}

namespace DocumentsCorePackServerConfig.Forms
{
    using System.Windows.Forms;
    using DocumentsCorePackServerConfig;
    using DocumentsCorePackServerConfig.Classes;
    using DocumentsCorePackServerConfig.Controller;

    /// <summary>
    /// A SharePoint document library and folder per entity, picked on the SharePoint server.
    /// </summary>
    public class EntityFolderForm : EntityValueDialog<ListLocation>
    {
        public EntityFolderForm() : base(false, "Library / folder")
        {
        }

        public AdvancedDictionary<string, ListLocation> SpsFolderEntitySpecificFolders
        {
            get { return Values; }
        }

        protected override ListLocation Pick(string entity, string displayName)
        {
            // The browser uses the SharePoint server name and https flag from the settings,
            // together with the certificate path and installation directory of the application.
            SharePointFolderBrowser browser = new SharePointFolderBrowser(SettingsController.Instance.SPSServerName, SettingsController.Instance.SpsHttps, AppContext.CertFilePath, AppContext.Instance.InstallationDirectory);
            browser.Text = "Folder for " + displayName;
            if (browser.ShowDialog(this) != DialogResult.OK)
                return null;
            return new ListLocation(browser.SelectedSite, browser.SelectedFolderName, browser.SelectedListName, browser.SelectedListId, browser.SelectedListSite);
        }

        protected override string Describe(ListLocation value)
        {
            // Empty site and folder parts are dropped with their slashes: site "hr", list "Docs",
            // folder "Offers" shows "hr/Docs/Offers", while a list "Docs" alone shows "Docs".
            return (string.IsNullOrEmpty(value.Site) ? "" : value.Site + "/") + value.List + (string.IsNullOrEmpty(value.Folder) ? "" : "/" + value.Folder);
        }
    }
}
