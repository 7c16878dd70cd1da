using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.Controller;
using DocumentsCorePackServerConfig.SiteDataSvc;

namespace DocumentsCorePackServerConfig
{
    /// <summary>
    /// A SharePoint document library as the settings name it (site, list id, list name), checked
    /// against the lists of the site (SiteData.asmx).
    /// </summary>
    internal class SharePointListConnection
    {
        private readonly string server;
        private readonly bool https;
        private readonly string site;
        private readonly string listId;
        private readonly string listInternalName;

        public SharePointListConnection(string server, bool https, string site, string listId, string listInternalName, string installDir)
        {
            this.server = server;
            this.https = https;
            this.site = site;
            this.listId = listId;
            this.listInternalName = listInternalName;
        }

        /// <summary>
        /// Does the setting name a library by its id, which can then be checked.
        /// </summary>
        public bool IsDocumentLibraryDefault()
        {
            return !string.IsNullOrEmpty(listId);
        }

        /// <summary>
        /// Is there a document library of that id on the site.
        /// </summary>
        public bool Verify()
        {
            SiteData siteData = new SiteData();
            siteData.Url = (https ? "https://" : "http://") + server + (string.IsNullOrEmpty(site) ? "" : "/" + site) + "/_vti_bin/SiteData.asmx";
            siteData.Credentials = SettingsController.Instance.SharePointCredentials;
            if (https)
            {
                siteData.ClientCertificates.Add(X509Certificate.CreateFromCertFile(AppContext.CertFilePath));
            }
            _sList[] lists;
            siteData.GetListCollection(out lists);
            foreach (_sList list in lists)
            {
                if (list.BaseType == "DocumentLibrary" && string.Equals(list.InternalName.Trim('{', '}'), listId.Trim('{', '}'), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public void AskUser()
        {
            MessageDialogs.Show(new MessageDialogs.MessageDialogRequest("The document library " + listInternalName + " (" + listId + ") was not found on the SharePoint site " + server + "/" + site + ". Please select it again.", "DocumentsCorePack Server Config", MessageBoxButtons.OK, MessageBoxIcon.Warning));
        }
    }
}
