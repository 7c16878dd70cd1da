using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using DocumentsCorePackServerConfig.Controller;

namespace DocumentsCorePackServerConfig.LineItemCount.XMLConfigurationTool
{
    /// <summary>
    /// The navigation items whose counts the web application shows (setting NavigationItems), in
    /// the shape it reads: &lt;navItems&gt;&lt;navContacts&gt;&lt;contact&gt;&lt;inner
    /// type="1;2"&gt;fetch XML&lt;/inner&gt;...&lt;/contact&gt;&lt;/navContacts&gt;...&lt;/navItems&gt;.
    /// An item's settings entity is its first child where that is no inner node: a related entity
    /// of the LineItemCountXML setting, whose CountFetch is the item's default fetch. The item's
    /// additional fetches (inner nodes) are within that child, or within the item where it has
    /// none. The default document holds one item per related entity of LineItemCountXML, named
    /// "nav" and its display collection name (navContacts), with that entity as settings entity.
    /// The tool reads the items from the settings store and saves them there at once.
    /// </summary>
    public class LineItemCounter : IXmlConfigSource
    {
        private XmlDocument configDocument = new XmlDocument();
        private readonly XmlDocument defaultDocument = new XmlDocument();
        private readonly XmlDocument lineItemCount = SettingsController.Instance.LineItemCountSettings;
        private XMLItemsChanged itemsChanged;

        public LineItemCounter()
        {
            string navigationItems = AppContext.Instance.ConfigurationReader.GetValue("NavigationItems", string.Empty);
            configDocument.LoadXml(string.IsNullOrEmpty(navigationItems) ? "<navItems />" : navigationItems);
            defaultDocument.AppendChild(defaultDocument.CreateElement("navItems"));
            // Without a saved LineItemCountXML there is no document element: the caller reports
            // that the LineItemCount changes must be saved first.
            foreach (XmlElement entity in lineItemCount.DocumentElement.SelectNodes("DocumentSummary/Entity"))
            {
                string navItem = "nav" + Regex.Replace(entity.GetAttribute("DisplayCollectionName"), @"\W", "");
                if (defaultDocument.DocumentElement.SelectSingleNode(navItem) == null && defaultDocument.DocumentElement.SelectSingleNode("*/" + entity.GetAttribute("Name")) == null)
                {
                    defaultDocument.DocumentElement.AppendChild(defaultDocument.CreateElement(navItem)).AppendChild(defaultDocument.CreateElement(entity.GetAttribute("Name")));
                }
            }
        }

        public void OnXMLItemsChanged(XMLItemsChanged handler)
        {
            itemsChanged += handler;
        }

        internal void RaiseItemsChanged()
        {
            if (itemsChanged != null)
            {
                itemsChanged();
            }
        }

        /// <summary>
        /// The related entities of the LineItemCountXML entries, each once.
        /// </summary>
        public string[] GetConfigNames()
        {
            List<string> names = new List<string>();
            foreach (XmlElement entity in lineItemCount.DocumentElement.SelectNodes("DocumentSummary/Entity"))
            {
                if (!names.Contains(entity.GetAttribute("Name")))
                {
                    names.Add(entity.GetAttribute("Name"));
                }
            }
            return names.ToArray();
        }

        /// <summary>
        /// The CountFetch of the related entity in LineItemCountXML, empty where it has none.
        /// </summary>
        internal string GetCountFetch(string settingsEntity)
        {
            foreach (XmlElement entity in lineItemCount.DocumentElement.SelectNodes("DocumentSummary/Entity"))
            {
                if (entity.GetAttribute("Name") == settingsEntity && entity["CountFetch"] != null)
                {
                    return entity["CountFetch"].InnerText;
                }
            }
            return string.Empty;
        }

        public IEnumerable<string> AvailableNames
        {
            get
            {
                foreach (XmlNode item in configDocument.DocumentElement.SelectNodes("*"))
                {
                    yield return item.Name;
                }
            }
        }

        /// <summary>
        /// fetch1 ... fetchN, one per additional fetch of the item.
        /// </summary>
        public string[] GetFieldNames(string navItem)
        {
            XmlNodeList fetches = Fetches(navItem).SelectNodes("inner");
            string[] names = new string[fetches.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = "fetch" + (i + 1);
            }
            return names;
        }

        public bool HasItem(string navItem)
        {
            XmlElement item = Item(navItem);
            return item != null && item.FirstChild is XmlElement && item.FirstChild.Name != "inner";
        }

        public string ReadSetting(string navItem)
        {
            return Item(navItem).FirstChild.Name;
        }

        public XmlDocument ConfigDocument
        {
            get { return configDocument; }
            set { configDocument = value; }
        }

        public XmlDocument DefaultDocument
        {
            get { return defaultDocument; }
        }

        internal XmlElement Item(string navItem)
        {
            return (XmlElement)configDocument.DocumentElement.SelectSingleNode(navItem);
        }

        /// <summary>
        /// The element that holds the item's inner nodes: its settings entity, else the item.
        /// </summary>
        internal XmlElement Fetches(string navItem)
        {
            return HasItem(navItem) ? (XmlElement)Item(navItem).FirstChild : Item(navItem);
        }
    }
}
