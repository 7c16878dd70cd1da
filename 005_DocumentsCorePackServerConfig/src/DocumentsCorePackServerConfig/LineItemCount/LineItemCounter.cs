using System.Collections.Generic;
using System.Xml;
using DocumentsCorePackServerConfig.Controller;

namespace DocumentsCorePackServerConfig.LineItemCount.XMLConfigurationTool
{
    /// <summary>
    /// The navigation items whose counts the web application shows (setting NavigationItems), in
    /// the shape it reads: &lt;navItems&gt;&lt;navActivities settingsentity="..."&gt;&lt;inner
    /// type="..."&gt;fetch XML&lt;/inner&gt;...&lt;/navActivities&gt;...&lt;/navItems&gt;. A nav
    /// item's settings entity is one of the entries of the LineItemCountXML setting (by Name).
    /// The default document is the items as they were stored when the tool opened.
    /// </summary>
    public class LineItemCounter : IXmlConfigSource
    {
        private XmlDocument configDocument;
        private readonly XmlDocument defaultDocument = new XmlDocument();
        private XMLItemsChanged itemsChanged;

        public LineItemCounter()
        {
            configDocument = SettingsController.Instance.NavigationItemsSettings;
            if (configDocument.DocumentElement == null)
            {
                configDocument.AppendChild(configDocument.CreateElement("navItems"));
            }
            defaultDocument.LoadXml(configDocument.OuterXml);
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
        /// The names of the LineItemCountXML entries.
        /// </summary>
        public string[] GetConfigNames()
        {
            List<string> names = new List<string>();
            XmlDocument lineItemCount = SettingsController.Instance.LineItemCountSettings;
            if (lineItemCount.DocumentElement != null)
            {
                foreach (XmlNode entry in lineItemCount.DocumentElement.ChildNodes)
                {
                    if (entry.Attributes != null && entry.Attributes["Name"] != null)
                    {
                        names.Add(entry.Attributes["Name"].Value);
                    }
                }
            }
            return names.ToArray();
        }

        public IEnumerable<string> AvailableNames
        {
            get
            {
                foreach (XmlNode item in configDocument.DocumentElement.ChildNodes)
                {
                    yield return item.Name;
                }
            }
        }

        /// <summary>
        /// fetch1 ... fetchN, one per fetch XML of the item.
        /// </summary>
        public string[] GetFieldNames(string navItem)
        {
            XmlNodeList fetches = Item(navItem).SelectNodes("inner");
            string[] names = new string[fetches.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = "fetch" + (i + 1);
            }
            return names;
        }

        public bool HasItem(string navItem)
        {
            XmlElement item = (XmlElement)configDocument.DocumentElement.SelectSingleNode(navItem);
            return item != null && item.HasAttribute("settingsentity");
        }

        public string ReadSetting(string navItem)
        {
            return Item(navItem).GetAttribute("settingsentity");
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
    }
}
