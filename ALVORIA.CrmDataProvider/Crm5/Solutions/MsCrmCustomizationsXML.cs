using System.Xml;
using ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions
{
    /// <summary>
    /// The customizations.xml of a solution: its entities with their ribbons and navigation, and
    /// its plug-in steps. Changes are made in the document and go with the solution's next import.
    /// </summary>
    public class MsCrmCustomizationsXML
    {
        public enum eImgSize
        {
            SMALLICON,
            LARGEICON
        }

        internal readonly XmlDocument Document;

        /// <summary>
        /// The language labels are written in: the solution's (a CRM language code).
        /// </summary>
        internal readonly int Language;

        internal MsCrmCustomizationsXML(XmlDocument inDocument, int inLanguage)
        {
            Document = inDocument;
            Language = inLanguage;
        }

        public CustomizationEntities Entities
        {
            get { return new CustomizationEntities(this); }
        }

        /// <summary>
        /// All plug-in steps of the solution.
        /// </summary>
        public SDKMessageSteps SDKMessageSteps
        {
            get { return new SDKMessageSteps(this, "", null); }
        }

        /// <summary>
        /// The steps of the plug-ins that run outside the sandbox.
        /// </summary>
        public SDKMessageSteps SDKMessageStepsNoSandBox
        {
            get { return new SDKMessageSteps(this, SDKMessageSteps.NOSANDBOXPLUGINS, null); }
        }

        /// <summary>
        /// The image a control of that id shows at that size: one it already has in the solution
        /// (e.g. set in CRM) stays, else inImage.
        /// </summary>
        public string OnRequestImageWrapper(string inId, string inImage, eImgSize inSize)
        {
            string attribute = inSize == eImgSize.SMALLICON ? "Image16by16" : "Image32by32";
            foreach (XmlElement control in Document.SelectNodes("/ImportExportXml/Entities/Entity/RibbonDiffXml/CustomActions/CustomAction/CommandUIDefinition/Group/Controls/*"))
            {
                if (control.GetAttribute("Id") == inId && control.GetAttribute(attribute) != "")
                {
                    return control.GetAttribute(attribute);
                }
            }
            return inImage;
        }
    }
}
