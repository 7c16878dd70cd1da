using System;
using System.IO;
using System.Net;
using ALVORIA.CrmDataProvider.Titan.Settings;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// Creates the document folders of CRM records the way the CRM plug-in does when a record is
    /// created: it asks the product's web application (DCPServerUrl, WebApplicationPort) to make
    /// the record's File Explorer folder, SharePoint folder or SharePoint site, and a subfolder of it.
    /// </summary>
    public class DirectoryInfo
    {
        private readonly ManagedConnection connection;

        public DirectoryInfo(ref ManagedConnection inConnection)
        {
            connection = inConnection;
        }

        public void CreateStandardSubDirectoryForEntity(Guid inId, string inEntity, string inSubfolder)
        {
            Call("/FileExplorer/FileExplorer.aspx", inId, inEntity, inSubfolder);
        }

        public void CreateCrmDirectoryForEntity(Guid inId, string inEntity, string inSubfolder)
        {
            Call("/Sharepoint/SharepointLink.aspx", inId, inEntity, inSubfolder);
        }

        public void CreateSharePointSite(Guid inId, string inEntity)
        {
            Call("/Sharepoint/SharepointLink.aspx", inId, inEntity, "");
        }

        private void Call(string inPage, Guid inId, string inEntity, string inSubfolder)
        {
            SettingsEntity settings = SettingsEntity.RetrieveSettingsEntity(connection.Product, eProductType.Product, connection, false, false);
            string url = settings.GetValue("DCPServerUrl");
            string port = settings.GetValue("WebApplicationPort", "");
            // A port holding "|" is not appended, as the plug-in does.
            if (port.Length > 0 && !port.Contains("|"))
            {
                url += ":" + port;
            }
            url += inPage + "?orgname=" + connection.InitParameters.OrganisationName + "&id=" + inId.ToString("B").ToUpper() + "&typeName=" + inEntity + "&noredirect=true";
            if (!string.IsNullOrEmpty(inSubfolder))
            {
                url += "&subfolder=" + Uri.EscapeDataString(inSubfolder);
            }
            WebRequest request = WebRequest.Create(url);
            request.Credentials = connection.InitParameters.LoginCredentials;
            using (WebResponse response = request.GetResponse())
            {
                new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
        }
    }
}
