using System.Collections.Generic;
using System.Web;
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
        /// <summary>
        /// Kept for the current request, so every associator of the request shares it and each
        /// request reads the configuration of its own organization.
        /// </summary>
        public static XmlDocument LineItemCountXML
        {
            get { return HttpContext.Current.Items["LineItemCountXML"] as XmlDocument; }
            set { HttpContext.Current.Items["LineItemCountXML"] = value; }
        }

        //register the line item classes list here once 
        private Dictionary<string, CRMEntityHTMLAssociator> _entityAssociaterList; 
        public Dictionary<string, CRMEntityHTMLAssociator> EntityAssociaterList
        {
            get { return _entityAssociaterList; }
            set { _entityAssociaterList = value; }
        }

        // holds the informations for the navigation items, for the current request as LineItemCountXML
        public static XmlDocument NavigationItemsXml
        {
            get { return HttpContext.Current.Items["NavigationItemsXml"] as XmlDocument; }
            set { HttpContext.Current.Items["NavigationItemsXml"] = value; }
        }

        /// <summary>
        /// Implementations fetch with fetchXML after replacing "[GUID]" with objId; type limits
        /// which "inner" nodes apply.
        /// </summary>
        public abstract void AddEntity(string name, string fetchXML,string objId, string type, XmlNode xmlNodeParent);

    }
}
