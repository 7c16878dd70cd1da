/*
 * Looks up and adds the Entity elements under the document root's Entities element, matching each
 * by its Name text regardless of case. Find backs both Contains and the indexer. The indexer
 * builds a missing entity's Name and EntityInfo/entity skeleton, appends it, and wraps the element
 * in a CustomizationEntity that gets the name in lower case.
 */
using System;
using System.Linq;
using System.Xml;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses
{
    /// <summary>
    /// The &lt;Entity&gt; elements of customizations.xml, by logical name (their &lt;Name&gt; is the
    /// schema name, which differs only in case).
    /// </summary>
    public class CustomizationEntities
    {
        private readonly MsCrmCustomizationsXML customizations;

        internal CustomizationEntities(MsCrmCustomizationsXML inCustomizations)
        {
            customizations = inCustomizations;
        }

        internal XmlElement EntitiesElement
        {
            // Child adds an empty Entities element under the root when there is none, so even a
            // lookup through Contains can change the document.
            get { return CustomizationEntity.Child(customizations.Document.DocumentElement, "Entities"); }
        }

        internal XmlElement Find(string inLogicalName)
        {
            // Only direct Entity children with a Name child count, and the first match wins, so of
            // two names differing only in case the earlier is returned.
            return EntitiesElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Entity"
                && e["Name"] != null && string.Equals(e["Name"].InnerText, inLogicalName, StringComparison.OrdinalIgnoreCase));
        }

        public bool Contains(string inLogicalName)
        {
            return Find(inLogicalName) != null;
        }

        /// <summary>
        /// The entity's customizations; an entity the solution does not hold yet is added to it.
        /// </summary>
        public CustomizationEntity this[string inLogicalName]
        {
            get
            {
                XmlElement entity = Find(inLogicalName);
                if (entity == null)
                {
                    entity = customizations.Document.CreateElement("Entity");
                    XmlElement name = CustomizationEntity.Child(entity, "Name");
                    name.SetAttribute("LocalizedName", inLogicalName);
                    name.SetAttribute("OriginalName", inLogicalName);
                    name.InnerText = inLogicalName;
                    CustomizationEntity.Child(CustomizationEntity.Child(entity, "EntityInfo"), "entity").SetAttribute("Name", inLogicalName);
                    EntitiesElement.AppendChild(entity);
                }
                // The name is lowered whatever case the caller used, e.g. "Account" becomes
                // "account" in the ribbon ids built from it.
                return new CustomizationEntity(customizations, entity, inLogicalName.ToLowerInvariant());
            }
        }
    }
}
