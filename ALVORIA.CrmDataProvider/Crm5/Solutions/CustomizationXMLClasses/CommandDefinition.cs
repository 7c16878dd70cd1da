using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses.RuleDefinitions;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses
{
    /// <summary>
    /// A &lt;CommandDefinition&gt; of an entity's ribbon: the rules it needs and its one action.
    /// </summary>
    public class CommandDefinition
    {
        /// <summary>
        /// Values a JavaScript action is handed.
        /// </summary>
        public enum eJavaScriptCommands
        {
            COMMANDPROPERTIES,
            SELECTEDENTITY,
            CLICKMENUCOMMAND,
            SELECTEDENTITIES,
            USEFLYOUT,
            GRIDTYPE,
            TARGETENTITYTYPENAME
        }

        /// <summary>
        /// The CRM parameter each value is, by eJavaScriptCommands; CLICKMENUCOMMAND and USEFLYOUT
        /// are always given as text.
        /// </summary>
        private static readonly string[] crmParameters = { "CommandProperties", "FirstPrimaryItemId", null, "SelectedControlSelectedItemIds", null, "SelectedControl", "SelectedEntityTypeName" };

        private const string WEBRESOURCE = "$webresource:";
        private const string ENABLERULE = "belmetix.dcp.EnableRule.";
        private const string DISPLAYRULE = "belmetix.dcp.DisplayRule.";

        private readonly CustomizationEntity entity;
        private readonly string id;

        internal CommandDefinition(CustomizationEntity inEntity, string inId)
        {
            entity = inEntity;
            id = inId;
        }

        private XmlElement Element(bool inCreate)
        {
            XmlElement commands = CustomizationEntity.Child(entity.Ribbon, "CommandDefinitions");
            XmlElement command = commands.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.GetAttribute("Id") == id);
            if (command == null && inCreate)
            {
                command = (XmlElement)commands.AppendChild(commands.OwnerDocument.CreateElement("CommandDefinition"));
                command.SetAttribute("Id", id);
                CustomizationEntity.Child(command, "EnableRules");
                CustomizationEntity.Child(command, "DisplayRules");
                CustomizationEntity.Child(command, "Actions");
            }
            return command;
        }

        private XmlElement JavaScriptFunctionElement
        {
            get
            {
                XmlElement command = Element(false);
                return command != null ? (XmlElement)command.SelectSingleNode("Actions/JavaScriptFunction") : null;
            }
        }

        /// <summary>
        /// The web resource of the JavaScript action, without "$webresource:".
        /// </summary>
        public string Library
        {
            get { return JavaScriptFunctionElement != null ? JavaScriptFunctionElement.GetAttribute("Library").Replace(WEBRESOURCE, "") : null; }
        }

        public string JavaScriptFunction
        {
            get { return JavaScriptFunctionElement != null ? JavaScriptFunctionElement.GetAttribute("FunctionName") : null; }
        }

        private XmlElement NewAction(string inName)
        {
            XmlElement actions = Element(true)["Actions"];
            actions.RemoveAll();
            return (XmlElement)actions.AppendChild(actions.OwnerDocument.CreateElement(inName));
        }

        internal void SetJavaScriptFunction(string inLibrary, string inFunction, IEnumerable<KeyValuePair<eJavaScriptCommands, string>> inParameters)
        {
            XmlElement function = NewAction("JavaScriptFunction");
            function.SetAttribute("Library", inLibrary.StartsWith(WEBRESOURCE) ? inLibrary : WEBRESOURCE + inLibrary);
            function.SetAttribute("FunctionName", inFunction);
            foreach (KeyValuePair<eJavaScriptCommands, string> parameter in inParameters)
            {
                string crmParameter = crmParameters[(int)parameter.Key];
                XmlElement element = (XmlElement)function.AppendChild(function.OwnerDocument.CreateElement(parameter.Value == null && crmParameter != null ? "CrmParameter" : "StringParameter"));
                element.SetAttribute("Value", parameter.Value ?? crmParameter ?? "");
            }
        }

        internal void SetUrl(string inWebResource, bool inPassParams)
        {
            XmlElement url = NewAction("Url");
            url.SetAttribute("Address", WEBRESOURCE + inWebResource);
            url.SetAttribute("PassParams", inPassParams ? "true" : "false");
        }

        /// <summary>
        /// The command needs the enable rule of each enable role and the display rule of the
        /// display role, in place of those it had; the entity's ribbon defines each rule once.
        /// </summary>
        internal void SetRules(eEnableRoles inEnableRoles, eDisplayRoles inDisplayRoles)
        {
            XmlElement command = Element(true);
            XmlElement enableRules = command["EnableRules"];
            XmlElement displayRules = command["DisplayRules"];
            enableRules.RemoveAll();
            displayRules.RemoveAll();
            XmlElement definitions = CustomizationEntity.Child(entity.Ribbon, "RuleDefinitions");
            if ((inEnableRoles & eEnableRoles.AtLeastOne) != 0)
            {
                AddRule(enableRules, definitions, "EnableRule", ENABLERULE + eEnableRoles.AtLeastOne, "<SelectionCountRule AppliesTo=\"SelectedControl\" Minimum=\"1\" />");
            }
            if ((inEnableRoles & eEnableRoles.OrganizationOwned) != 0)
            {
                AddRule(enableRules, definitions, "EnableRule", ENABLERULE + eEnableRoles.OrganizationOwned, "<RecordPrivilegeRule PrivilegeType=\"Read\" AppliesTo=\"PrimaryEntity\" />");
            }
            if ((inEnableRoles & eEnableRoles.MobileExpress) != 0)
            {
                AddRule(enableRules, definitions, "EnableRule", ENABLERULE + eEnableRoles.MobileExpress, "<CrmClientTypeRule Type=\"Mobile\" InvertResult=\"true\" />");
            }
            if (inDisplayRoles == eDisplayRoles.WEB)
            {
                AddRule(displayRules, definitions, "DisplayRule", DISPLAYRULE + "WEB", "<CrmClientTypeRule Type=\"Web\" />");
            }
            else if (inDisplayRoles == eDisplayRoles.OUTLOOK)
            {
                AddRule(displayRules, definitions, "DisplayRule", DISPLAYRULE + "OUTLOOK", "<CrmClientTypeRule Type=\"Outlook\" />");
            }
        }

        private static void AddRule(XmlElement inReferences, XmlElement inDefinitions, string inKind, string inId, string inRuleXml)
        {
            XmlElement reference = (XmlElement)inReferences.AppendChild(inReferences.OwnerDocument.CreateElement(inKind));
            reference.SetAttribute("Id", inId);
            XmlElement rules = CustomizationEntity.Child(inDefinitions, inKind + "s");
            if (!rules.ChildNodes.OfType<XmlElement>().Any(r => r.GetAttribute("Id") == inId))
            {
                XmlElement rule = (XmlElement)rules.AppendChild(rules.OwnerDocument.CreateElement(inKind));
                rule.SetAttribute("Id", inId);
                rule.InnerXml = inRuleXml;
            }
        }

        /// <summary>
        /// Removes the product's rule definitions that no command of the entity refers to.
        /// </summary>
        internal static void DeleteUnusedRules(CustomizationEntity inEntity)
        {
            XmlElement ribbon = inEntity.Ribbon;
            HashSet<string> used = new HashSet<string>(ribbon.SelectNodes("CommandDefinitions/CommandDefinition/*/*/@Id").OfType<XmlAttribute>().Select(a => a.Value));
            foreach (XmlElement rule in ribbon.SelectNodes("RuleDefinitions/*/*").OfType<XmlElement>().Where(r => r.GetAttribute("Id").StartsWith("belmetix.dcp.") && !used.Contains(r.GetAttribute("Id"))).ToList())
            {
                rule.ParentNode.RemoveChild(rule);
            }
        }
    }
}
