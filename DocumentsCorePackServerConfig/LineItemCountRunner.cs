using System.Xml;
using DocumentsCorePackServerConfig.LineItemCount.XMLConfigurationTool;

namespace DocumentsCorePackServerConfig
{
    /// <summary>
    /// Runs the LineItemCount configuration tool on a model and edits the model as the tool's
    /// buttons ask; the members carry the names the form calls them by.
    /// </summary>
    public class LineItemCountRunner : IConfigStore
    {
        private readonly LineItemCounter model;
        private readonly ConfigToolForm form;

        public LineItemCountRunner(IXmlConfigSource model)
        {
            this.model = (LineItemCounter)model;
            form = new ConfigToolForm(this, model);
            form.RefreshNavItemList();
            form.ShowDialog();
        }

        private XmlElement Item(string navItem)
        {
            return model.Item(navItem);
        }

        private XmlElement Fetch(string navItem, int index)
        {
            return (XmlElement)model.Fetches(navItem).SelectNodes("inner")[index];
        }

        /// <summary>
        /// Lists the items again and selects the item, which lists its fetches.
        /// </summary>
        private void ShowItems(string navItem)
        {
            model.RaiseItemsChanged();
            form.FetchXmlListBox.Items.Clear();
            form.SettingsEntityComboBox.SelectedIndex = 0;
            form.SettingsEntityFetchXmlTextBox.Text = string.Empty;
            form.NavItemListBox.SelectedItem = navItem;
        }

        /// <summary>
        /// Adds a navigation item; a name XPath cannot take throws an XPathException.
        /// </summary>
        public void AddNaviItem(string navItem)
        {
            if (model.ConfigDocument.DocumentElement.SelectSingleNode(navItem) == null)
            {
                model.ConfigDocument.DocumentElement.AppendChild(model.ConfigDocument.CreateElement(navItem));
            }
            ShowItems(navItem);
        }

        public void DeleteNaviItem(string navItem)
        {
            model.ConfigDocument.DocumentElement.RemoveChild(Item(navItem));
            ShowItems(null);
        }

        public void RenameNaviItem(string oldNavItem, string newNavItem)
        {
            model.ConfigDocument.DocumentElement.SelectSingleNode(newNavItem);
            XmlElement old = Item(oldNavItem);
            XmlElement renamed = model.ConfigDocument.CreateElement(newNavItem);
            while (old.HasChildNodes)
            {
                renamed.AppendChild(old.FirstChild);
            }
            model.ConfigDocument.DocumentElement.ReplaceChild(renamed, old);
            ShowItems(newNavItem);
        }

        /// <summary>
        /// The settings entity's default fetch: its CountFetch in LineItemCountXML.
        /// </summary>
        public string GetDefaultFetch(string settingsEntity)
        {
            return model.GetCountFetch(settingsEntity);
        }

        /// <summary>
        /// Takes the settings entity from the item; its fetches stay with the item.
        /// </summary>
        public void RemoveSettingsEntity(string navItem)
        {
            if (model.HasItem(navItem))
            {
                XmlNode settingsEntity = Item(navItem).FirstChild;
                while (settingsEntity.HasChildNodes)
                {
                    Item(navItem).AppendChild(settingsEntity.FirstChild);
                }
                Item(navItem).RemoveChild(settingsEntity);
            }
        }

        /// <summary>
        /// Gives the item the settings entity, which takes the item's fetches.
        /// </summary>
        public void AddToSettingsEntity(string navItem, string settingsEntity)
        {
            XmlElement entity = model.ConfigDocument.CreateElement(settingsEntity);
            while (Item(navItem).HasChildNodes)
            {
                entity.AppendChild(Item(navItem).FirstChild);
            }
            Item(navItem).AppendChild(entity);
        }

        /// <summary>
        /// Replaces the item's settings entity by another, which keeps the fetches.
        /// </summary>
        public void ReplaceSettingsEntity(string navItem, string settingsEntity)
        {
            RemoveSettingsEntity(navItem);
            AddToSettingsEntity(navItem, settingsEntity);
        }

        public string GetValueAt(string navItem, int index)
        {
            return Fetch(navItem, index).InnerText;
        }

        public string GetFetchType(string navItem, int index)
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
        public void DeleteFetchXml(string navItem, int index)
        {
            model.Fetches(navItem).RemoveChild(Fetch(navItem, index));
            ShowItems(navItem);
        }

        /// <summary>
        /// Adds a fetch XML to the item; its type is the record type codes it is for ("1;2").
        /// </summary>
        public void AddFetchXml(string fetchXml, string navItem, string settingsEntity)
        {
            XmlElement fetch = model.ConfigDocument.CreateElement("inner");
            fetch.AppendChild(model.ConfigDocument.CreateCDataSection(fetchXml));
            SetType(fetch, settingsEntity);
            model.Fetches(navItem).AppendChild(fetch);
            ShowItems(navItem);
        }

        private static void SetType(XmlElement fetch, string settingsEntity)
        {
            if (string.IsNullOrEmpty(settingsEntity))
                fetch.RemoveAttribute("type");
            else
                fetch.SetAttribute("type", settingsEntity);
        }

        /// <summary>
        /// Writes the items to the NavigationItems setting at once.
        /// </summary>
        public void Save()
        {
            AppContext.Instance.Dalc.SetValue("NavigationItems", model.ConfigDocument.OuterXml);
        }

        /// <summary>
        /// Imports the default items (the fetches of LineItemCountXML) that the items lack.
        /// </summary>
        public void ImportDefaultItems()
        {
            foreach (XmlNode item in model.DefaultDocument.DocumentElement.ChildNodes)
            {
                if (Item(item.Name) == null)
                {
                    model.ConfigDocument.DocumentElement.AppendChild(model.ConfigDocument.ImportNode(item, true));
                }
            }
            ShowItems(null);
        }

        /// <summary>
        /// Saves the current items (the form asks before overwriting them with the defaults).
        /// </summary>
        public void SaveBeforeReset()
        {
            Save();
        }

        /// <summary>
        /// Overwrites the items with the default items.
        /// </summary>
        public void Reset()
        {
            model.ConfigDocument = (XmlDocument)model.DefaultDocument.Clone();
            ShowItems(null);
        }
    }
}
