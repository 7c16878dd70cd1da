/*
 * Calls the GetSiteTemplates operation of SharePoint's Sites SOAP service for one language id,
 * returning the service's uint result from slot 0 of Invoke's array and the templates from slot 1.
 * No constructor here sets Url, so the caller sets it first.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace DocumentsCorePackServerConfig.SitesSvc
{
    /// <summary>
    /// SOAP client of SharePoint's /_vti_bin/Sites.asmx: the site templates of a language.
    /// </summary>
    [WebServiceBinding(Name = "SitesSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Sites : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetSiteTemplates", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetSiteTemplates(uint LCID, out Template[] TemplateList)
        {
            object[] results = Invoke("GetSiteTemplates", new object[] { LCID });
            TemplateList = (Template[])results[1];
            return (uint)results[0];
        }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Template
    {
        /// <summary>
        /// Name and Title are read from XML attributes of each Template element, not from child
        /// elements.
        /// </summary>
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Title;
    }
}
