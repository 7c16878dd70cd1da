using System.Web.Services;
using System.Web.Services.Protocols;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// Client of the product's UploadFile web service in SharePoint (_vti_bin/UploadFile.asmx):
    /// the members DirectoryInfo and the config tool call.
    /// </summary>
    [WebServiceBinding(Name = "UploadFileSoap", Namespace = SharePointUploadFile.Namespace)]
    public class SharePointUploadFile : SoapHttpClientProtocol
    {
        public const string Namespace = "http://sharepoint.microsoft.com/samples/";

        [SoapDocumentMethod(Namespace + "GetLCID", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public string GetLCID(string inSPServer)
        {
            return (string)Invoke("GetLCID", new object[] { inSPServer })[0];
        }

        [SoapDocumentMethod(Namespace + "GenerateSite", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public string GenerateSite(string inSPServer, string siteURL, string siteTitle, string siteDescription, int lcid, bool useUniquePerm, bool convertIfThere, string spTemplate, string docLibName)
        {
            return (string)Invoke("GenerateSite", new object[] { inSPServer, siteURL, siteTitle, siteDescription, lcid, useUniquePerm, convertIfThere, spTemplate, docLibName })[0];
        }

        [SoapDocumentMethod(Namespace + "WebServiceVersion", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public string WebServiceVersion()
        {
            return (string)Invoke("WebServiceVersion", new object[0])[0];
        }

        /// <summary>
        /// Gives the account alone full control of the folder at the URL; "True" on success.
        /// </summary>
        [SoapDocumentMethod(Namespace + "Initiate", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public string Initiate(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return (string)Invoke("Initiate", new object[] { inCompleteURL, inNTAccountOrCrmGUID })[0];
        }
    }

    /// <summary>
    /// Client of SharePoint's document workspace web service (_vti_bin/Dws.asmx): CreateFolder
    /// makes the folder of a server-relative URL and answers "&lt;Result/&gt;" or an "&lt;Error&gt;".
    /// </summary>
    [WebServiceBinding(Name = "DwsSoap", Namespace = SharePointDws.Namespace)]
    public class SharePointDws : SoapHttpClientProtocol
    {
        public const string Namespace = "http://schemas.microsoft.com/sharepoint/soap/dws/";

        [SoapDocumentMethod(Namespace + "CreateFolder", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public string CreateFolder(string url)
        {
            return (string)Invoke("CreateFolder", new object[] { url })[0];
        }
    }
}
