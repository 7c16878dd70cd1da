using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses.RuleDefinitions;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses
{
    /// <summary>
    /// The product's group on a ribbon tab of an entity: a &lt;CustomAction&gt; that puts a
    /// &lt;Group Id="belmetix.dcp.&lt;ribbon&gt;.&lt;entity&gt;.Group"&gt; on the tab; its buttons are the
    /// controls of that group. One control per id: asking for another kind under an id replaces it.
    /// </summary>
    public abstract class CustomActionGroup
    {
        internal readonly CustomizationEntity Entity;
        private readonly XmlElement customAction;

        internal CustomActionGroup(CustomizationEntity inEntity, XmlElement inCustomAction)
        {
            Entity = inEntity;
            customAction = inCustomAction;
        }

        private static string GroupId(CustomizationEntity inEntity, string inRibbon)
        {
            return "belmetix.dcp." + inRibbon + "." + inEntity.LogicalName + ".Group";
        }

        internal static XmlElement Find(CustomizationEntity inEntity, string inRibbon)
        {
            XmlElement ribbon = inEntity.Element["RibbonDiffXml"];
            if (ribbon == null || ribbon["CustomActions"] == null)
            {
                return null;
            }
            return ribbon["CustomActions"].ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.GetAttribute("Id") == GroupId(inEntity, inRibbon) + ".CustomAction");
        }

        internal static XmlElement CreateOrRetrieve(CustomizationEntity inEntity, string inRibbon, string inLocation)
        {
            XmlElement customAction = Find(inEntity, inRibbon);
            if (customAction == null)
            {
                string id = GroupId(inEntity, inRibbon);
                customAction = (XmlElement)CustomizationEntity.Child(inEntity.Ribbon, "CustomActions").AppendChild(inEntity.Element.OwnerDocument.CreateElement("CustomAction"));
                customAction.SetAttribute("Id", id + ".CustomAction");
                customAction.SetAttribute("Location", inLocation);
                customAction.SetAttribute("Sequence", "900");
                XmlElement group = CustomizationEntity.Child(CustomizationEntity.Child(customAction, "CommandUIDefinition"), "Group");
                group.SetAttribute("Id", id);
                group.SetAttribute("Sequence", "900");
                group.SetAttribute("Title", "Documents");
                group.SetAttribute("Template", "Mscrm.Templates.Flexible2");
                CustomizationEntity.Child(group, "Controls").SetAttribute("Id", id + ".Controls");
            }
            return customAction;
        }

        /// <summary>
        /// The group's controls; a group that was removed with its last button is put back.
        /// </summary>
        internal XmlElement Controls
        {
            get
            {
                if (customAction.ParentNode == null)
                {
                    CustomizationEntity.Child(Entity.Ribbon, "CustomActions").AppendChild(customAction);
                }
                return customAction["CommandUIDefinition"]["Group"]["Controls"];
            }
        }

        /// <summary>
        /// The group leaves the ribbon with its last control.
        /// </summary>
        internal void RemoveIfEmpty()
        {
            if (!Controls.HasChildNodes)
            {
                customAction.ParentNode.RemoveChild(customAction);
            }
        }

        private Button Wrap(XmlElement inControl)
        {
            switch (inControl.LocalName)
            {
                case "SplitButton":
                    return new SplitButton(this, inControl);
                case "FlyoutAnchor":
                    return new FlyOutButton(this, inControl);
                default:
                    return new Button(this, inControl);
            }
        }

        public Button RetrieveButton(string inId)
        {
            XmlElement control = Controls.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.GetAttribute("Id") == inId);
            return control != null ? Wrap(control) : null;
        }

        /// <summary>
        /// The controls whose id starts with inIdPrefix.
        /// </summary>
        public List<Button> RetrieveButtons(string inIdPrefix)
        {
            return Controls.ChildNodes.OfType<XmlElement>().Where(c => c.GetAttribute("Id").StartsWith(inIdPrefix)).Select(Wrap).ToList();
        }

        /// <summary>
        /// The control of that id and kind, made when missing (a control of another kind under the
        /// id gives way); its command gets the rules of the roles.
        /// </summary>
        private Button CreateOrRetrieve(string inId, string inKind, eEnableRoles inEnableRoles, eDisplayRoles inDisplayRoles)
        {
            XmlElement control = Controls.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.GetAttribute("Id") == inId);
            if (control != null && control.LocalName != inKind)
            {
                Controls.RemoveChild(control);
                control = null;
            }
            if (control == null)
            {
                control = (XmlElement)Controls.AppendChild(Controls.OwnerDocument.CreateElement(inKind));
                control.SetAttribute("Id", inId);
                control.SetAttribute("Command", inId + ".Command");
                control.SetAttribute("Sequence", (Controls.ChildNodes.Count * 10).ToString());
                control.SetAttribute("LabelText", "$LocLabels:" + inId + ".LabelText");
                control.SetAttribute("ToolTipTitle", "$LocLabels:" + inId + ".ToolTipTitle");
                control.SetAttribute("ToolTipDescription", "$LocLabels:" + inId + ".ToolTipDescription");
                control.SetAttribute("TemplateAlias", "o1");
            }
            Button button = Wrap(control);
            button.Command.SetRules(inEnableRoles, inDisplayRoles);
            return button;
        }

        public SplitButton CreateOrRetrieveSplitButton(string inId, eEnableRoles inEnableRoles, eDisplayRoles inDisplayRoles)
        {
            SplitButton button = (SplitButton)CreateOrRetrieve(inId, "SplitButton", inEnableRoles, inDisplayRoles);
            button.Element.SetAttribute("PopulateDynamically", "true");
            button.Element.SetAttribute("PopulateQueryCommand", inId + ".Command.FillMenu");
            return button;
        }

        public Button CreateOrRetrieveButton(string inId, eEnableRoles inEnableRoles, eDisplayRoles inDisplayRoles)
        {
            return CreateOrRetrieve(inId, "Button", inEnableRoles, inDisplayRoles);
        }

        /// <summary>
        /// A button that opens a page of the product (a web resource); inPassParams hands it the
        /// record's id and type.
        /// </summary>
        public Button CreateOrRetrieveProductLinkButton(string inId, string inWebResource, eEnableRoles inEnableRoles, eDisplayRoles inDisplayRoles, bool inPassParams)
        {
            Button button = CreateOrRetrieveButton(inId, inEnableRoles, inDisplayRoles);
            button.Command.SetUrl(inWebResource, inPassParams);
            return button;
        }

        public Button RetrieveProductLinkButton(string inId)
        {
            return RetrieveButton(inId);
        }
    }

    public class CustomActionGroupGrid : CustomActionGroup
    {
        internal CustomActionGroupGrid(CustomizationEntity inEntity, XmlElement inCustomAction) : base(inEntity, inCustomAction)
        {
        }
    }

    public class CustomActionGroupSubGrid : CustomActionGroupGrid
    {
        internal CustomActionGroupSubGrid(CustomizationEntity inEntity, XmlElement inCustomAction) : base(inEntity, inCustomAction)
        {
        }
    }

    public class CustomActionGroupForm : CustomActionGroup
    {
        internal CustomActionGroupForm(CustomizationEntity inEntity, XmlElement inCustomAction) : base(inEntity, inCustomAction)
        {
        }
    }
}
