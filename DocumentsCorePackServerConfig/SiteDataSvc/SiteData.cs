/*
 * Calls three operations of SharePoint's SiteData SOAP service through the inherited
 * SoapHttpClientProtocol.Invoke, which sends the arguments and returns the response as an object
 * array. Each method returns the service's uint result from slot 0 and copies the later slots, in
 * the order the response lists them, into its out parameters. Those parameters are typed as the
 * classes below, which XmlSerializer fills from the SharePoint soap namespace. No constructor here
 * sets Url, so a caller sets it before the first call.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace DocumentsCorePackServerConfig.SiteDataSvc
{
    /// <summary>
    /// SOAP client of SharePoint's /_vti_bin/SiteData.asmx: the lists and folders of a web.
    /// </summary>
    [WebServiceBinding(Name = "SiteDataSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class SiteData : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetListCollection", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetListCollection(out _sList[] vLists)
        {
            // No arguments are sent; the wrapped response's return value arrives in results[0] and
            // the out parameter vLists in results[1].
            object[] results = Invoke("GetListCollection", new object[0]);
            vLists = (_sList[])results[1];
            return (uint)results[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/EnumerateFolder", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint EnumerateFolder(string strFolderUrl, out _sFPUrl[] vUrls)
        {
            // The folder URL is the one argument, sent as strFolderUrl; the entries come back in
            // results[1], files and folders alike, told apart by IsFolder.
            object[] results = Invoke("EnumerateFolder", new object[] { strFolderUrl });
            vUrls = (_sFPUrl[])results[1];
            return (uint)results[0];
        }

        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/GetWeb", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetWeb(out _sWebMetadata sWebMetadata, out _sWebWithTime[] vWebs, out _sListWithTime[] vLists, out _sFPUrl[] vFPUrls, out string strRoles, [XmlArrayItem("string", IsNullable = false)] out string[] vRolesUsers, [XmlArrayItem("string", IsNullable = false)] out string[] vRolesGroups)
        {
            // Slots 1 to 7 follow the order of the out parameters, so reordering the parameters
            // without these casts would put values into the wrong variables or fail a cast.
            object[] results = Invoke("GetWeb", new object[0]);
            sWebMetadata = (_sWebMetadata)results[1];
            vWebs = (_sWebWithTime[])results[2];
            vLists = (_sListWithTime[])results[3];
            vFPUrls = (_sFPUrl[])results[4];
            strRoles = (string)results[5];
            vRolesUsers = (string[])results[6];
            vRolesGroups = (string[])results[7];
            return (uint)results[0];
        }
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sList
    {
        public string InternalName;
        public string Title;
        public string BaseType;
        public string DefaultViewUrl;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sFPUrl
    {
        public string Url;
        public bool IsFolder;
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sWebMetadata
    {
        public uint Language;
    }

    /// <summary>
    /// With no fields, each entry of vWebs, and of vLists below, deserializes as an empty object,
    /// so a caller learns only how many there are.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sWebWithTime
    {
    }

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class _sListWithTime
    {
    }
}
