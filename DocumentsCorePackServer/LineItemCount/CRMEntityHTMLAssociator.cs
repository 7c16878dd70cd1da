using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;

namespace DocumentsCorePackServer.LineItemCount
{
    /// <summary>
    /// The counts of one navigation item of a CRM form, named as the item's element id (a child of
    /// the NavigationItems setting). The decorators set a count per key: "&lt;name&gt;inner&lt;n&gt;" for
    /// the n-th inner fetch, the entity's name for the relation's count fetch, and for the activities
    /// "innerActive0" (open), "innerActiveHistory0" (closed) and "innerActiveHistoryEM0" (e-mail
    /// previews). BuildHTMLCounts turns them into the count of each element id: the inner fetches
    /// have preference, so the item counts their sum where there are any, else the relation's count;
    /// the closed activities count for navActivityHistory, the e-mail previews for
    /// alvoria_emailsignaturelink.
    /// </summary>
    public class CRMEntityHTMLAssociator : ICRMEntityHTMLAssociater
    {
        private string navItemName;
        private Dictionary<string, int> entities = new Dictionary<string, int>();
        private Dictionary<string, int> htmlCounts = new Dictionary<string, int>();
        private XmlDocument xmlDoc;

        public CRMEntityHTMLAssociator(string inNavItemName)
        {
            navItemName = inNavItemName;
        }

        public Dictionary<string, int> Entities
        {
            get { return entities; }
            set { entities = value; }
        }

        public XmlDocument XmlDoc
        {
            get { return xmlDoc; }
            set { xmlDoc = value; }
        }

        /// <summary>
        /// Sets the count of the key; a key set again takes the new count.
        /// </summary>
        public void AddEntity(string entityName, int count)
        {
            entities[entityName] = count;
        }

        public void BuildHTMLCounts()
        {
            htmlCounts = new Dictionary<string, int>();
            int innerCount = 0;
            int relationCount = 0;
            bool hasInner = false;
            bool hasRelation = false;
            foreach (KeyValuePair<string, int> entity in entities)
            {
                if (entity.Key == "innerActiveHistory0")
                {
                    htmlCounts["navActivityHistory"] = entity.Value;
                }
                else if (entity.Key == "innerActiveHistoryEM0")
                {
                    htmlCounts["alvoria_emailsignaturelink"] = entity.Value;
                }
                else if (Regex.IsMatch(entity.Key, "inner(Active)?[0-9]+$"))
                {
                    hasInner = true;
                    innerCount += entity.Value;
                }
                else
                {
                    hasRelation = true;
                    relationCount += entity.Value;
                }
            }
            if (hasInner || hasRelation)
            {
                htmlCounts[navItemName] = hasInner ? innerCount : relationCount;
            }
        }

        /// <summary>
        /// Each element id with its count, as the last BuildHTMLCounts made them.
        /// </summary>
        public IEnumerator<KeyValuePair<string, int>> GetEnumerator()
        {
            return htmlCounts.GetEnumerator();
        }

        public XmlNode GetSingleNode(string nodeXPathExpression)
        {
            return xmlDoc == null ? null : xmlDoc.SelectSingleNode(nodeXPathExpression);
        }
    }
}
