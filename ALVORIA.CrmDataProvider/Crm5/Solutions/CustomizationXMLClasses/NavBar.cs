/*
 * Finds and builds the navigation bar of an entity's main form and the product links in it.
 * Element(false) only looks, while Element(true) builds each missing level from FormXml down.
 * CreateOrRetrieveProductLink looks the link up first and adds it when missing. It then rewrites
 * the link's Url and PassParams in both cases. NavBarItem edits or removes the one element it
 * wraps.
 */
using System;
using System.Linq;
using System.Xml;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions.CustomizationXMLClasses
{
    /// <summary>
    /// The navigation bar of an entity's main form (FormXml/forms[@type='main']/systemform/form/
    /// Navigation/NavBar). A product link is a &lt;NavBarItem&gt; whose Url is a page of the product.
    /// </summary>
    public class NavBar
    {
        private readonly CustomizationEntity entity;

        internal NavBar(CustomizationEntity inEntity)
        {
            entity = inEntity;
        }

        /// <summary>
        /// The NavBar element; with inCreate a missing main form or navigation is added.
        /// </summary>
        internal XmlElement Element(bool inCreate)
        {
            // The path matches forms by its type attribute and takes the first systemform; any
            // missing level gives null.
            XmlElement navBar = (XmlElement)entity.Element.SelectSingleNode("FormXml/forms[@type='main']/systemform/form/Navigation/NavBar");
            if (navBar == null && inCreate)
            {
                XmlElement formXml = entity.Element["FormXml"];
                if (formXml == null)
                {
                    // InsertBefore with a null reference node appends, so without RibbonDiffXml
                    // the new FormXml goes last.
                    formXml = (XmlElement)entity.Element.InsertBefore(entity.Element.OwnerDocument.CreateElement("FormXml"), entity.Element["RibbonDiffXml"]);
                }
                XmlElement forms = (XmlElement)formXml.SelectSingleNode("forms[@type='main']");
                if (forms == null)
                {
                    forms = (XmlElement)formXml.AppendChild(formXml.OwnerDocument.CreateElement("forms"));
                    forms.SetAttribute("type", "main");
                }
                XmlElement systemForm = forms["systemform"];
                if (systemForm == null)
                {
                    systemForm = CustomizationEntity.Child(forms, "systemform");
                    CustomizationEntity.Child(systemForm, "formid").InnerText = Guid.NewGuid().ToString("B");
                }
                navBar = CustomizationEntity.Child(CustomizationEntity.Child(CustomizationEntity.Child(systemForm, "form"), "Navigation"), "NavBar");
            }
            return navBar;
        }

        public NavBarItem RetrieveProductLink(string inId)
        {
            XmlElement navBar = Element(false);
            // An item with the id but no Url is not taken as a product link here, so
            // CreateOrRetrieveProductLink then adds a second item with that id.
            XmlElement item = navBar != null ? navBar.ChildNodes.OfType<XmlElement>().FirstOrDefault(i => i.LocalName == "NavBarItem" && i.GetAttribute("Id") == inId && i.HasAttribute("Url")) : null;
            return item != null ? new NavBarItem(item) : null;
        }

        /// <summary>
        /// The link to the web resource; inPassParams hands the page the record's id and type.
        /// </summary>
        public NavBarItem CreateOrRetrieveProductLink(string inId, string inWebResource, bool inPassParams)
        {
            NavBarItem link = RetrieveProductLink(inId);
            XmlElement item = link != null ? link.Element : null;
            if (item == null)
            {
                XmlElement navBar = Element(true);
                item = (XmlElement)navBar.AppendChild(navBar.OwnerDocument.CreateElement("NavBarItem"));
                item.SetAttribute("Id", inId);
                item.SetAttribute("Area", "Info");
                // Counted after the append, so the Sequence is ten times the new item's position:
                // a NavBar with two items before gives 30.
                item.SetAttribute("Sequence", (navBar.ChildNodes.Count * 10).ToString());
                CustomizationEntity.Child(item, "Titles");
            }
            // This also runs for a link that was found, so a call points an existing link at the
            // new web resource and parameter setting.
            item.SetAttribute("Url", "$webresource:" + inWebResource);
            item.SetAttribute("PassParams", inPassParams ? "1" : "0");
            return new NavBarItem(item);
        }
    }

    public class NavBarItem
    {
        internal readonly XmlElement Element;

        internal NavBarItem(XmlElement inElement)
        {
            Element = inElement;
        }

        /// <summary>
        /// The link's title in the language (a CRM language code, e.g. 1033).
        /// </summary>
        public void SetLanguageTitle(int inLanguageCode, string inTitle)
        {
            // Finds or adds the Title whose LCID is the code's decimal text, so a second call for
            // 1033 overwrites Text instead of adding a Title.
            CustomizationEntity.Child(CustomizationEntity.Child(Element, "Titles"), "Title", "LCID", inLanguageCode.ToString()).SetAttribute("Text", inTitle);
        }

        public void Delete()
        {
            // Once removed the element has no parent, so a second Delete does nothing.
            if (Element.ParentNode != null)
            {
                Element.ParentNode.RemoveChild(Element);
            }
        }
    }
}
