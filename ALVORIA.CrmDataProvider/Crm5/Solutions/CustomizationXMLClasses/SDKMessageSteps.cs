using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses
{
    /// <summary>
    /// Plug-in steps of the solution (customizations.xml's SdkMessageProcessingSteps): those of the
    /// plug-in types whose name starts with a prefix, on one entity or on all.
    /// </summary>
    public class SDKMessageSteps
    {
        /// <summary>
        /// The plug-ins that run outside CRM's sandbox.
        /// </summary>
        internal const string NOSANDBOXPLUGINS = "ALVORIA.Plugins.NoSandbox.";

        private readonly MsCrmCustomizationsXML customizations;
        private readonly string pluginTypePrefix;
        private readonly string entity;

        internal SDKMessageSteps(MsCrmCustomizationsXML inCustomizations, string inPluginTypePrefix, string inEntity)
        {
            customizations = inCustomizations;
            pluginTypePrefix = inPluginTypePrefix;
            entity = inEntity;
        }

        private XmlElement StepsElement
        {
            get { return CustomizationEntity.Child(customizations.Document.DocumentElement, "SdkMessageProcessingSteps"); }
        }

        private static string Value(XmlElement inStep, string inName)
        {
            return inStep[inName] != null ? inStep[inName].InnerText : "";
        }

        private List<XmlElement> Steps
        {
            get
            {
                return StepsElement.ChildNodes.OfType<XmlElement>().Where(s => Value(s, "PluginTypeName").StartsWith(pluginTypePrefix)
                    && (entity == null || Value(s, "PrimaryObjectTypeCode") == entity)).ToList();
            }
        }

        public void Clear()
        {
            foreach (XmlElement step in Steps)
            {
                step.ParentNode.RemoveChild(step);
            }
        }

        /// <summary>
        /// The step that runs the plug-in type on the message of this entity, synchronously after
        /// the operation (stage 40), made when missing.
        /// </summary>
        public XmlElement CreateOrRetrieveStep(string inPluginType, string inMessage)
        {
            XmlElement step = Steps.FirstOrDefault(s => Value(s, "PluginTypeName") == inPluginType && Value(s, "SdkMessageName") == inMessage);
            if (step == null)
            {
                step = (XmlElement)StepsElement.AppendChild(customizations.Document.CreateElement("SdkMessageProcessingStep"));
                step.SetAttribute("Name", inPluginType + ": " + inMessage + " of " + entity);
                step.SetAttribute("SdkMessageProcessingStepId", Guid.NewGuid().ToString("B"));
                string[][] values = { new[] { "PluginTypeName", inPluginType }, new[] { "SdkMessageName", inMessage }, new[] { "PrimaryObjectTypeCode", entity },
                    new[] { "Mode", "0" }, new[] { "Rank", "1" }, new[] { "Stage", "40" }, new[] { "SupportedDeployment", "0" } };
                foreach (string[] value in values)
                {
                    CustomizationEntity.Child(step, value[0]).InnerText = value[1];
                }
            }
            return step;
        }
    }
}
