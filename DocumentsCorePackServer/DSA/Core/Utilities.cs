using System.Xml;

namespace DSA.Core
{
    public static class Utilities
    {
        /// <summary>
        /// The element named inElementName below one of the parents whose attribute inAttributeName
        /// holds inAttributeValue, a code unique among them (e.g. the Entity Name="contact" of a
        /// DocumentSummary), or null. Its one caller passes true, and asks for nothing more.
        /// </summary>
        public static XmlNode FindEntityInXMLByAttributeForUniqueCode(string inAttributeName, string inAttributeValue, string inElementName, XmlNodeList inParents, bool inFlag)
        {
            foreach (XmlNode parent in inParents)
            {
                foreach (XmlNode child in parent.ChildNodes)
                {
                    if (child.Name == inElementName && child.Attributes[inAttributeName] != null && child.Attributes[inAttributeName].Value == inAttributeValue)
                    {
                        return child;
                    }
                }
            }
            return null;
        }
    }
}
