using System.Web.Services;
using System.Web.Services.Protocols;

namespace DocumentsCorePackServerConfig.UploadFileSvc
{
    /// <summary>
    /// SOAP client of the UploadFile web service (010) in SharePoint's /_vti_bin/UploadFile.asmx.
    /// </summary>
    [WebServiceBinding(Name = "UploadFileSoap", Namespace = "http://sharepoint.microsoft.com/samples/")]
    public class UploadFile : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://sharepoint.microsoft.com/samples/WebServiceVersion", RequestNamespace = "http://sharepoint.microsoft.com/samples/", ResponseNamespace = "http://sharepoint.microsoft.com/samples/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string WebServiceVersion()
        {
            return (string)Invoke("WebServiceVersion", new object[0])[0];
        }

        /// <summary>
        /// Gives the account alone full control of the folder at the URL; "True" on success.
        /// </summary>
        [SoapDocumentMethod("http://sharepoint.microsoft.com/samples/Initiate", RequestNamespace = "http://sharepoint.microsoft.com/samples/", ResponseNamespace = "http://sharepoint.microsoft.com/samples/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string Initiate(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return (string)Invoke("Initiate", new object[] { inCompleteURL, inNTAccountOrCrmGUID })[0];
        }
    }
}
