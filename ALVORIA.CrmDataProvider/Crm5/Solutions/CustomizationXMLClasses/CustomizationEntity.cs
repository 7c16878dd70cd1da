using System.Linq;
using System.Xml;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses
{
    /// <summary>
    /// One &lt;Entity&gt; of customizations.xml: its ribbon (RibbonDiffXml), the navigation of its
    /// main form (FormXml) and the plug-in steps registered on it.
    /// </summary>
    public class CustomizationEntity
    {
        internal readonly MsCrmCustomizationsXML Customizations;
        internal readonly XmlElement Element;
        internal readonly string LogicalName;

        internal CustomizationEntity(MsCrmCustomizationsXML inCustomizations, XmlElement inElement, string inLogicalName)
        {
            Customizations = inCustomizations;
            Element = inElement;
            LogicalName = inLogicalName;
        }

        /// <summary>
        /// The child element of that name; it is added when missing.
        /// </summary>
        internal static XmlElement Child(XmlElement inParent, string inName)
        {
            XmlElement child = inParent[inName];
            if (child == null)
            {
                child = (XmlElement)inParent.AppendChild(inParent.OwnerDocument.CreateElement(inName));
            }
            return child;
        }

        /// <summary>
        /// The child element of that name whose attribute has the value; it is added when missing.
        /// </summary>
        internal static XmlElement Child(XmlElement inParent, string inName, string inAttribute, string inValue)
        {
            XmlElement child = inParent.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName == inName && c.GetAttribute(inAttribute) == inValue);
            if (child == null)
            {
                child = (XmlElement)inParent.AppendChild(inParent.OwnerDocument.CreateElement(inName));
                child.SetAttribute(inAttribute, inValue);
            }
            return child;
        }

        public GridRibbon Grid
        {
            get { return new GridRibbon(this); }
        }

        public FormRibbon Form
        {
            get { return new FormRibbon(this); }
        }

        public NavBar NavBar
        {
            get { return new NavBar(this); }
        }

        public SDKMessageSteps SDKMessageStepsNoSandBox
        {
            get { return new SDKMessageSteps(Customizations, SDKMessageSteps.NOSANDBOXPLUGINS, LogicalName); }
        }

        /// <summary>
        /// The entity's ribbon; a new one has the sections CRM's format lists, in its order.
        /// </summary>
        internal XmlElement Ribbon
        {
            get
            {
                XmlElement ribbon = Element["RibbonDiffXml"];
                if (ribbon == null)
                {
                    ribbon = Child(Element, "RibbonDiffXml");
                    Child(ribbon, "CustomActions");
                    Child(Child(ribbon, "Templates"), "RibbonTemplates").SetAttribute("Id", "Mscrm.Templates");
                    Child(ribbon, "CommandDefinitions");
                    XmlElement rules = Child(ribbon, "RuleDefinitions");
                    Child(rules, "TabDisplayRules");
                    Child(rules, "DisplayRules");
                    Child(rules, "EnableRules");
                    Child(ribbon, "LocLabels");
                }
                return ribbon;
            }
        }

        public bool HasNavBar()
        {
            return NavBar.Element(false) != null;
        }

        /// <summary>
        /// Removes the navigation the export brought along (items of CRM and of others), so that
        /// the import does not write over it; with inKeepProductLinks the product links (the items
        /// with a Url) stay.
        /// </summary>
        public void DeleteNavigation(bool inKeepProductLinks)
        {
            XmlElement navBar = NavBar.Element(false);
            if (navBar != null)
            {
                foreach (XmlElement item in navBar.ChildNodes.OfType<XmlElement>().ToList())
                {
                    if (!inKeepProductLinks || !(item.LocalName == "NavBarItem" && item.HasAttribute("Url")))
                    {
                        navBar.RemoveChild(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The grid ribbons of an entity: its home grid and the sub-grids that list it.
    /// </summary>
    public class GridRibbon
    {
        private readonly CustomizationEntity entity;

        internal GridRibbon(CustomizationEntity inEntity)
        {
            entity = inEntity;
        }

        public CustomActionGroupGrid RetrieveGroup()
        {
            XmlElement customAction = CustomActionGroup.Find(entity, "grid");
            return customAction != null ? new CustomActionGroupGrid(entity, customAction) : null;
        }

        public CustomActionGroupGrid CreateOrRetrieveGroup()
        {
            return new CustomActionGroupGrid(entity, CustomActionGroup.CreateOrRetrieve(entity, "grid", "Mscrm.HomepageGrid." + entity.LogicalName + ".MainTab.Groups._children"));
        }

        public CustomActionGroupSubGrid RetrieveSubGridGroup()
        {
            XmlElement customAction = CustomActionGroup.Find(entity, "subgrid");
            return customAction != null ? new CustomActionGroupSubGrid(entity, customAction) : null;
        }

        public CustomActionGroupSubGrid CreateOrRetrieveSubGridGroup()
        {
            return new CustomActionGroupSubGrid(entity, CustomActionGroup.CreateOrRetrieve(entity, "subgrid", "Mscrm.SubGrid." + entity.LogicalName + ".MainTab.Groups._children"));
        }
    }

    /// <summary>
    /// The ribbon of an entity's form.
    /// </summary>
    public class FormRibbon
    {
        private readonly CustomizationEntity entity;

        internal FormRibbon(CustomizationEntity inEntity)
        {
            entity = inEntity;
        }

        public CustomActionGroupForm RetrieveGroup()
        {
            XmlElement customAction = CustomActionGroup.Find(entity, "form");
            return customAction != null ? new CustomActionGroupForm(entity, customAction) : null;
        }

        public CustomActionGroupForm CreateOrRetrieveGroup()
        {
            return new CustomActionGroupForm(entity, CustomActionGroup.CreateOrRetrieve(entity, "form", "Mscrm.Form." + entity.LogicalName + ".MainTab.Groups._children"));
        }
    }
}
