using System.Collections.Generic;
using System.Xml;

namespace DocumentsCorePackServerConfig.LineItemCount.XMLConfigurationTool
{
    /// <summary>
    /// Tells the form that the navigation items changed.
    /// </summary>
    public delegate void XMLItemsChanged();

    /// <summary>
    /// The model of the LineItemCount configuration tool: the navigation items, each with its
    /// settings entity and fetch XMLs.
    /// </summary>
    public interface IXmlConfigSource
    {
        void OnXMLItemsChanged(XMLItemsChanged handler);
        string[] GetConfigNames();
        IEnumerable<string> AvailableNames { get; }
        string[] GetFieldNames(string navItem);
        bool HasItem(string navItem);
        string ReadSetting(string navItem);
        XmlDocument ConfigDocument { get; set; }
        XmlDocument DefaultDocument { get; }
    }

    /// <summary>
    /// The controller of the LineItemCount configuration tool. Its members are named as the
    /// form calls them; each does what the form's button that calls it does.
    /// </summary>
    public interface IConfigStore
    {
        void AddNaviItem(string navItem);
        void DeleteNaviItem(string navItem);
        void RenameNaviItem(string oldNavItem, string newNavItem);
        string GetDefaultFetch(string settingsEntity);
        void RemoveSettingsEntity(string navItem);
        void AddToSettingsEntity(string navItem, string settingsEntity);
        void ReplaceSettingsEntity(string navItem, string settingsEntity);
        string GetValueAt(string navItem, int index);
        string GetFetchType(string navItem, int index);
        void SetItemDetails(string navItem, string fetchXml, string settingsEntity, int index);
        void DeleteFetchXml(string navItem, int index);
        void AddFetchXml(string fetchXml, string navItem, string settingsEntity);
        void Save();
        void ImportDefaultItems();
        void SaveBeforeReset();
        void Reset();
    }
}
