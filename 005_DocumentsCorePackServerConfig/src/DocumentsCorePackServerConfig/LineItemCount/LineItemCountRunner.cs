using System.Xml;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.LineItemCount.XMLConfigurationTool;
using AppContext = ___codefort.AppContext;

namespace DocumentsCorePackServerConfig
{
    /// <summary>
    /// Runs the LineItemCount configuration tool on a model and edits the model as the tool's
    /// buttons ask; the members carry the names the form calls them by.
    /// </summary>
    public class LineItemCountRunner : IConfigStore
    {
        private readonly LineItemCounter model;

        public LineItemCountRunner(IXmlConfigSource model)
        {
            this.model = (LineItemCounter)model;
            ConfigToolForm form = new ConfigToolForm(this, model);
            form.RefreshNavItemList();
            form.ShowDialog();
        }

        private XmlElement Item(string navItem)
        {
            return model.Item(navItem);
        }

        private XmlElement Fetch(string navItem, int index)
        {
            return (XmlElement)Item(navItem).SelectNodes("inner")[index];
        }

        /// <summary>
        /// Adds a navigation item; a name XPath cannot take throws an XPathException.
        /// </summary>
        public void DeleteConfigNode(string navItem)
        {
            if (model.ConfigDocument.DocumentElement.SelectSingleNode(navItem) == null)
            {
                model.ConfigDocument.DocumentElement.AppendChild(model.ConfigDocument.CreateElement(navItem));
            }
            model.RaiseItemsChanged();
        }

        public void DeleteNaviItem(string navItem)
        {
            model.ConfigDocument.DocumentElement.RemoveChild(Item(navItem));
            model.RaiseItemsChanged();
        }

        public void RenameNaviItem(string oldNavItem, string newNavItem)
        {
            model.ConfigDocument.DocumentElement.SelectSingleNode(newNavItem);
            XmlElement old = Item(oldNavItem);
            XmlElement renamed = model.ConfigDocument.CreateElement(newNavItem);
            foreach (XmlAttribute attribute in old.Attributes)
            {
                renamed.SetAttribute(attribute.Name, attribute.Value);
            }
            while (old.HasChildNodes)
            {
                renamed.AppendChild(old.FirstChild);
            }
            model.ConfigDocument.DocumentElement.ReplaceChild(renamed, old);
            model.RaiseItemsChanged();
        }

        /// <summary>
        /// The LineItemCountXML entry of that name, as XML.
        /// </summary>
        public string SelectSettingsEntity(string settingsEntity)
        {
            XmlElement root = SettingsController.Instance.LineItemCountSettings.DocumentElement;
            foreach (XmlNode entry in root == null ? (XmlNodeList)new XmlDocument().ChildNodes : root.ChildNodes)
            {
                if (entry.Attributes != null && entry.Attributes["Name"] != null && entry.Attributes["Name"].Value == settingsEntity)
                {
                    return entry.OuterXml;
                }
            }
            return string.Empty;
        }

        public void ClearItem(string navItem)
        {
            Item(navItem).RemoveAttribute("settingsentity");
        }

        public void AddToSettingsEntity(string navItem, string settingsEntity)
        {
            Item(navItem).SetAttribute("settingsentity", settingsEntity);
        }

        public void RenameItem(string navItem, string settingsEntity)
        {
            Item(navItem).SetAttribute("settingsentity", settingsEntity);
        }

        public string GetValueAt(string navItem, int index)
        {
            return Fetch(navItem, index).InnerText;
        }

        public string GetSettingsEntityName(string navItem, int index)
        {
            return Fetch(navItem, index).GetAttribute("type");
        }

        public void SetItemDetails(string navItem, string fetchXml, string settingsEntity, int index)
        {
            XmlElement fetch = Fetch(navItem, index);
            fetch.RemoveAll();
            fetch.AppendChild(model.ConfigDocument.CreateCDataSection(fetchXml));
            SetType(fetch, settingsEntity);
        }

        /// <summary>
        /// Deletes the fetch XML at the index.
        /// </summary>
        public void SetItemOrder(string navItem, int index)
        {
            Item(navItem).RemoveChild(Fetch(navItem, index));
        }

        /// <summary>
        /// Adds a fetch XML to the item.
        /// </summary>
        public void SetItemValue(string fetchXml, string navItem, string settingsEntity)
        {
            XmlElement fetch = model.ConfigDocument.CreateElement("inner");
            fetch.AppendChild(model.ConfigDocument.CreateCDataSection(fetchXml));
            SetType(fetch, settingsEntity);
            Item(navItem).AppendChild(fetch);
        }

        private static void SetType(XmlElement fetch, string settingsEntity)
        {
            if (string.IsNullOrEmpty(settingsEntity))
                fetch.RemoveAttribute("type");
            else
                fetch.SetAttribute("type", settingsEntity);
        }

        /// <summary>
        /// Writes the items to the NavigationItems setting.
        /// </summary>
        public void Save()
        {
            SettingsController.Instance.NavigationItemsSettings = model.ConfigDocument;
            AppContext.Instance.Dalc.SetValue("NavigationItems", model.ConfigDocument.OuterXml);
        }

        /// <summary>
        /// Takes the count fetches of the LineItemCountXML entries into navigation items named as
        /// their entities, each with the entry as its settings entity.
        /// </summary>
        public void Validate()
        {
            XmlElement root = SettingsController.Instance.LineItemCountSettings.DocumentElement;
            if (root == null)
                return;
            foreach (XmlElement entry in root.SelectNodes("*[@Name]"))
            {
                foreach (XmlElement entity in entry.SelectNodes("Entity[@Name and CountFetch]"))
                {
                    string navItem = entity.GetAttribute("Name");
                    DeleteConfigNode(navItem);
                    SetItemValue(entity.SelectSingleNode("CountFetch").InnerText, navItem, entry.GetAttribute("Name"));
                }
            }
            model.RaiseItemsChanged();
        }

        /// <summary>
        /// Keeps the current items (the form asks before overwriting them with the defaults).
        /// </summary>
        public void Load()
        {
            Save();
        }

        /// <summary>
        /// Goes back to the default items.
        /// </summary>
        public void Reset()
        {
            model.ConfigDocument.LoadXml(model.DefaultDocument.OuterXml);
            model.RaiseItemsChanged();
        }
    }
}
