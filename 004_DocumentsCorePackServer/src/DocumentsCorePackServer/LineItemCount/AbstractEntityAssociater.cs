using System.Collections.Generic;
using System.Xml;

namespace DocumentsCorePackServer.LineItemCount
{
    /// <summary>
    /// Base of the decorator chain; each AddEntity call counts related items for one navigation
    /// entry and stores the count in the matching line item object.
    /// </summary>
    public abstract class AbstractEntityAssociater 
    {
        // holds the original configuration for the numbers
        private static XmlDocument _lineItemCountXML;//register the xml file here once!
        /// <summary>
        /// Static, so the configuration is shared by every associator in the process rather than
        /// held per instance.
        /// </summary>
        public static XmlDocument LineItemCountXML
        {
            get { return AbstractEntityAssociater._lineItemCountXML; }
            set { AbstractEntityAssociater._lineItemCountXML = value; }
        }

        //register the line item classes list here once 
        private Dictionary<string, CRMEntityHTMLAssociator> _entityAssociaterList; 
        public Dictionary<string, CRMEntityHTMLAssociator> EntityAssociaterList
        {
            get { return _entityAssociaterList; }
            set { _entityAssociaterList = value; }
        }

        // holds the informations for the navigation items
        private static XmlDocument _navigationItemsXml; //register the naviation items xml file here once! 
        public static XmlDocument NavigationItemsXml
        {
            get { return AbstractEntityAssociater._navigationItemsXml; }
            set { AbstractEntityAssociater._navigationItemsXml = value; }
        }

        /// <summary>
        /// Implementations fetch with fetchXML after replacing "[GUID]" with objId; type limits
        /// which "inner" nodes apply.
        /// </summary>
        public abstract void AddEntity(string name, string fetchXML,string objId, string type, XmlNode xmlNodeParent);

    }
}
