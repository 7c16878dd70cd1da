using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses
{
    /// <summary>
    /// A control of the product's ribbon group. Its command is &lt;Id&gt;.Command (a split button's
    /// menu commands are &lt;Id&gt;.Command.FillMenu and .ClickMenu); its texts are the LocLabels
    /// &lt;Id&gt;.LabelText, .ToolTipTitle and .ToolTipDescription, set in the solution's language.
    /// </summary>
    public class Button
    {
        internal readonly CustomActionGroup Group;
        internal readonly XmlElement Element;

        internal Button(CustomActionGroup inGroup, XmlElement inElement)
        {
            Group = inGroup;
            Element = inElement;
        }

        public string Id
        {
            get { return Element.GetAttribute("Id"); }
        }

        /// <summary>
        /// The label in each language.
        /// </summary>
        public List<ButtonLabel> Labels
        {
            get
            {
                XmlElement label = CustomizationEntity.Child(Group.Entity.Ribbon, "LocLabels").ChildNodes.OfType<XmlElement>().FirstOrDefault(l => l.GetAttribute("Id") == Id + ".LabelText");
                if (label == null)
                {
                    return new List<ButtonLabel>();
                }
                return label.SelectNodes("Titles/Title").OfType<XmlElement>().Select(t => new ButtonLabel(t.GetAttribute("description"))).ToList();
            }
        }

        public CommandDefinition Command
        {
            get { return new CommandDefinition(Group.Entity, Id + ".Command"); }
        }

        private void SetLocLabel(string inName, string inText)
        {
            XmlElement label = CustomizationEntity.Child(CustomizationEntity.Child(Group.Entity.Ribbon, "LocLabels"), "LocLabel", "Id", Id + "." + inName);
            CustomizationEntity.Child(CustomizationEntity.Child(label, "Titles"), "Title", "languagecode", Group.Entity.Customizations.Language.ToString()).SetAttribute("description", inText);
        }

        public void SetLabel(string inText)
        {
            SetLocLabel("LabelText", inText);
        }

        public void SetToolTipTitle(string inText)
        {
            SetLocLabel("ToolTipTitle", inText);
        }

        public void SetToolTipDescription(string inText)
        {
            SetLocLabel("ToolTipDescription", inText);
        }

        public void SetImage16x16(string inImage)
        {
            Element.SetAttribute("Image16by16", inImage);
        }

        public void SetImage32x32(string inImage)
        {
            Element.SetAttribute("Image32by32", inImage);
        }

        /// <summary>
        /// The button calls the function of the JavaScript library (a web resource).
        /// </summary>
        public void SetAction(string inLibrary, string inFunction)
        {
            SetAction(inLibrary, inFunction, new List<CommandDefinition.eJavaScriptCommands>());
        }

        /// <summary>
        /// As above, handing the function CRM's values of the parameters, in their order.
        /// </summary>
        public void SetAction(string inLibrary, string inFunction, List<CommandDefinition.eJavaScriptCommands> inParameters)
        {
            Command.SetJavaScriptFunction(inLibrary, inFunction, inParameters.Select(p => new KeyValuePair<CommandDefinition.eJavaScriptCommands, string>(p, null)));
        }

        /// <summary>
        /// Removes the control only: its commands, labels and rules stay for a control of another
        /// kind under the same id.
        /// </summary>
        public void DeleteNoCascade()
        {
            if (Element.ParentNode != null)
            {
                Element.ParentNode.RemoveChild(Element);
            }
        }

        /// <summary>
        /// Removes the control with its commands and labels, the rules no other command uses, and
        /// the group when it was the last control.
        /// </summary>
        public void Delete()
        {
            DeleteNoCascade();
            XmlElement ribbon = Group.Entity.Ribbon;
            foreach (XmlElement command in CustomizationEntity.Child(ribbon, "CommandDefinitions").ChildNodes.OfType<XmlElement>().Where(c => c.GetAttribute("Id") == Id + ".Command" || c.GetAttribute("Id").StartsWith(Id + ".Command.")).ToList())
            {
                command.ParentNode.RemoveChild(command);
            }
            foreach (XmlElement label in CustomizationEntity.Child(ribbon, "LocLabels").ChildNodes.OfType<XmlElement>().Where(l => l.GetAttribute("Id").StartsWith(Id + ".")).ToList())
            {
                label.ParentNode.RemoveChild(label);
            }
            CommandDefinition.DeleteUnusedRules(Group.Entity);
            Group.RemoveIfEmpty();
        }
    }

    /// <summary>
    /// A button with a menu that a JavaScript function fills when it opens.
    /// </summary>
    public class SplitButton : Button
    {
        internal SplitButton(CustomActionGroup inGroup, XmlElement inElement) : base(inGroup, inElement)
        {
        }

        /// <summary>
        /// The function that fills the menu (command &lt;Id&gt;.Command.FillMenu); a parameter without
        /// a value hands on CRM's value, one with a value hands on that text.
        /// </summary>
        public void SetFillMenuAction(string inLibrary, string inFunction, Dictionary<CommandDefinition.eJavaScriptCommands, string> inParameters)
        {
            new CommandDefinition(Group.Entity, Id + ".Command.FillMenu").SetJavaScriptFunction(inLibrary, inFunction, inParameters);
        }

        /// <summary>
        /// The function a menu item calls (command &lt;Id&gt;.Command.ClickMenu).
        /// </summary>
        public void SetClickMenuAction(string inLibrary, string inFunction)
        {
            new CommandDefinition(Group.Entity, Id + ".Command.ClickMenu").SetJavaScriptFunction(inLibrary, inFunction, new KeyValuePair<CommandDefinition.eJavaScriptCommands, string>[] { new KeyValuePair<CommandDefinition.eJavaScriptCommands, string>(CommandDefinition.eJavaScriptCommands.COMMANDPROPERTIES, null) });
        }
    }

    /// <summary>
    /// A fly-out (&lt;FlyoutAnchor&gt;) in the group.
    /// </summary>
    public class FlyOutButton : Button
    {
        internal FlyOutButton(CustomActionGroup inGroup, XmlElement inElement) : base(inGroup, inElement)
        {
        }
    }

    /// <summary>
    /// A label of a button in one language.
    /// </summary>
    public class ButtonLabel
    {
        public readonly string Value;

        internal ButtonLabel(string inValue)
        {
            Value = inValue;
        }
    }
}
