using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace DocumentsCorePackServerConfig.WebsSvc
{
    /// <summary>
    /// SOAP client of SharePoint's /_vti_bin/Webs.asmx: the webs below a site.
    /// </summary>
    [WebServiceBinding(Name = "WebsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Webs : SoapHttpClientProtocol
    {
        /// <summary>
        /// A Webs element with a Web element (attributes Title and Url) for each web.
        /// </summary>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetAllSubWebCollection", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetAllSubWebCollection()
        {
            return (XmlNode)Invoke("GetAllSubWebCollection", new object[0])[0];
        }
    }
}
