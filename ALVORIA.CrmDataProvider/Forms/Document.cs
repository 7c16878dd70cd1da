using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ALVORIA.CrmDataProvider.Crm5.Solutions;
using ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses;

namespace ALVORIA.CrmDataProvider.Forms
{
    /// <summary>
    /// The ribbon label document: the labels of the product's ribbon buttons by id pattern (e.g.
    /// "belmetix.dcp.form.printinword.*"), which the ribbon label editor sets. Save writes them on
    /// every matching button of the customizations that Complete was given.
    /// </summary>
    public static partial class Document
    {
        private static MsCrmCustomizationsXML customizations;
        private static readonly Dictionary<string, string> labels = new Dictionary<string, string>();
        private static bool changed;

        /// <summary>
        /// The customizations the labels go into.
        /// </summary>
        public static void Complete(MsCrmCustomizationsXML inCustomizations)
        {
            customizations = inCustomizations;
        }

        /// <summary>
        /// Have the labels changed since they were last saved.
        /// </summary>
        public static bool HasChanged
        {
            get { return changed; }
        }

        public static void Save()
        {
            foreach (XmlElement name in customizations.Document.SelectNodes("/ImportExportXml/Entities/Entity/Name").OfType<XmlElement>().ToList())
            {
                CustomizationEntity entity = customizations.Entities[name.InnerText];
                CustomActionGroup[] groups = { entity.Grid.RetrieveGroup(), entity.Grid.RetrieveSubGridGroup(), entity.Form.RetrieveGroup() };
                foreach (CustomActionGroup group in groups.Where(g => g != null))
                {
                    foreach (KeyValuePair<string, string> label in labels)
                    {
                        foreach (Button button in group.RetrieveButtons(label.Key.TrimEnd('*')))
                        {
                            button.SetLabel(label.Value);
                            button.SetToolTipTitle(label.Value);
                            button.SetToolTipDescription(label.Value);
                        }
                    }
                }
            }
            changed = false;
        }
    }
}
