/*
 * Shows a small window listing the user-localized display names of one entity's lookup attributes,
 * read from the shared AppContext.Instance.CrmMetadata. The list's selection turns the OK button
 * on, and after the window closes with OK the caller reads SelectedLookupDisplayName.
 */
namespace DocumentsCorePackServerConfig.Forms
{
    using System.Drawing;
    using System.Windows.Forms;
    using ALVORIA.CrmDataProvider.Helper;
    using Microsoft.Xrm.Sdk.Metadata;

    /// <summary>
    /// Lists the lookups of an entity; OK gives the display name of the one chosen.
    /// </summary>
    public class VRelationWindow : Form
    {
        private readonly ListBox lookups = new ListBox();

        public VRelationWindow(string entityLogicalName)
        {
            ClientSize = new Size(360, 320);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            lookups.Location = new Point(8, 8);
            lookups.Size = new Size(344, 270);
            EntityMetadata entity = AppContext.Instance.CrmMetadata[entityLogicalName];
            foreach (AttributeMetadata attribute in entity.AttributesOnDemand(AppContext.Instance.CrmMetadata, EntityFilters.Attributes))
            {
                // Lookups without a user-localized label are left out, and the list holds labels,
                // not logical names, so two lookups with the same label show twice and the caller
                // gets the same string for either.
                if (attribute is LookupAttributeMetadata && attribute.DisplayName != null && attribute.DisplayName.UserLocalizedLabel != null)
                    lookups.Items.Add(attribute.DisplayName.UserLocalizedLabel.Label);
            }
            // OK stays off until a lookup is chosen: the caller reads the choice into its grid.
            Button ok = new Button { Text = "OK", Location = new Point(184, 286), DialogResult = DialogResult.OK, Enabled = false };
            lookups.SelectedIndexChanged += delegate { ok.Enabled = lookups.SelectedItem != null; };
            Button cancel = new Button { Text = "Cancel", Location = new Point(272, 286), DialogResult = DialogResult.Cancel };
            Controls.Add(lookups);
            Controls.Add(ok);
            Controls.Add(cancel);
        }

        public string SelectedLookupDisplayName
        {
            // Null while nothing is selected, but OK cannot be pressed in that state.
            get { return lookups.SelectedItem as string; }
        }
    }
}
