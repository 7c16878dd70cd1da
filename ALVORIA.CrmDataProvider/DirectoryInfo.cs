using System;
using System.IO;
using System.Linq;
using System.Net;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.Plugins.NoSandbox.Common;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace ALVORIA.CrmDataProvider
{
    /// <summary>
    /// The document folder of a CRM record, made where it is not yet, where the product's settings
    /// place it. On the file share: in FxFolder&lt;entity&gt; (with FxSeparateByBu: FxBuFolder&lt;the
    /// owning business unit&gt;), else FxDocumentsDefaultFolder, the folder "&lt;name&gt;{ID}", which
    /// keeps its name when the record is renamed. In SharePoint (SPSServerName, SPShttps, the
    /// account SPSUser/SPSDomain/SPSPassword), save method "folders": in the entity's list
    /// (SPSSite/SPSList/SPSFolder&lt;entity&gt;, else SPSDocumentsDefaultSite/List/Folder) a folder
    /// named by the record's id, where SPSnewFolderForEachRow&lt;entity&gt; (else ...Default) is on;
    /// "sites": under SPSSitesRootSite (or SPSSitesEntitySpecificSiteUrl&lt;entity&gt;) a site named
    /// by the record's id and titled with its name, of the template and with the library the
    /// settings name. A subfolder is made inside. Each method returns the folder's path or URL, or
    /// a text beginning with "Error" that tells what failed.
    /// </summary>
    public class DirectoryInfo
    {
        private readonly ManagedConnection connection;

        public DirectoryInfo(ref ManagedConnection inConnection)
        {
            connection = inConnection;
        }

        private SettingsEntity Settings
        {
            get { return SettingsEntity.RetrieveSettingsEntity(eProduct.DocumentsCorePackServer, eProductType.Server, connection, false, false); }
        }

        /// <summary>
        /// The record's folder on the file share, with the subfolder ("" for none).
        /// </summary>
        public string CreateStandardSubDirectoryForEntity(Guid inId, string inEntity, string inSubfolder)
        {
            try
            {
                SettingsEntity settings = Settings;
                Guid businessUnit;
                string id = inId.ToString("B").ToUpper();
                string name = RecordName(inId, inEntity, out businessUnit) + id;
                string folder = settings.GetValue("FxFolder" + inEntity, settings.GetValue("FxDocumentsDefaultFolder"));
                if ("true".Equals(settings.GetValue("FxSeparateByBu"), StringComparison.OrdinalIgnoreCase))
                {
                    folder = settings.GetValue("FxBuFolder" + businessUnit.ToString("N").ToUpper(), settings.GetValue("FxDocumentsDefaultFolder"));
                }
                string recordFolder = Directory.Exists(folder) ? Directory.GetDirectories(folder).FirstOrDefault(d => Path.GetFileName(d).ToUpper().Contains(id)) : null;
                recordFolder = Path.Combine(recordFolder ?? Path.Combine(folder, name), inSubfolder ?? "");
                Directory.CreateDirectory(recordFolder);
                return recordFolder;
            }
            catch (Exception ex)
            {
                return "Error(CreateStandardSubDirectoryForEntity): " + ex.Message;
            }
        }

        public string CreateCrmDirectoryForEntity(Guid inId, string inEntity, string inSubfolder)
        {
            return SPFolderStrukturlink(inId, inEntity, inSubfolder);
        }

        public string CreateSharePointSite(Guid inId, string inEntity)
        {
            return SPSiteStrukturlink(inId, inEntity);
        }

        /// <summary>
        /// The URL of the record's SharePoint folder, with the subfolder ("" or null for none).
        /// </summary>
        public string SPFolderStrukturlink(Guid id, string typeName, string subfolder)
        {
            try
            {
                SettingsEntity settings = Settings;
                string folder = string.IsNullOrEmpty(settings.GetValue("SPSList" + typeName))
                    ? "/" + settings.GetValue("SPSDocumentsDefaultSite") + "/" + settings.GetValue("SPSDocumentsDefaultList") + "/" + settings.GetValue("SPSDocumentsDefaultFolder")
                    : "/" + settings.GetValue("SPSSite" + typeName) + "/" + settings.GetValue("SPSList" + typeName) + "/" + settings.GetValue("SPSFolder" + typeName);
                folder = folder.Replace("//", "/").TrimEnd('/');
                SharePointDws dws = new SharePointDws();
                dws.Url = SharePointServer(settings) + "/_vti_bin/Dws.asmx";
                dws.Credentials = SharePointCredentials(settings);
                if ("true".Equals(settings.GetValue("SPSnewFolderForEachRow" + typeName, settings.GetValue("SPSnewFolderForEachRowDefault", "true")), StringComparison.OrdinalIgnoreCase))
                {
                    folder = folder + "/" + id.ToString("N").ToUpper();
                    CreateFolder(dws, folder);
                }
                if (!string.IsNullOrEmpty(subfolder))
                {
                    folder = folder + "/" + subfolder;
                    CreateFolder(dws, folder);
                }
                return SharePointServer(settings) + folder;
            }
            catch (Exception ex)
            {
                return "Error(SPFolderStrukturlink): " + ex.Message;
            }
        }

        /// <summary>
        /// The URL of the record's SharePoint site.
        /// </summary>
        public string SPSiteStrukturlink(Guid id, string typeName)
        {
            try
            {
                SettingsEntity settings = Settings;
                string site = id.ToString("N").ToUpper();
                string root = (SharePointServer(settings) + "/" + settings.GetValue("SPSSitesEntitySpecificSiteUrl" + typeName, settings.GetValue("SPSSitesRootSite", ""))).TrimEnd('/');
                Guid businessUnit;
                SharePointUploadFile uploadFile = new SharePointUploadFile();
                uploadFile.Url = SharePointServer(settings) + "/_vti_bin/UploadFile.asmx";
                uploadFile.Credentials = SharePointCredentials(settings);
                string result = uploadFile.GenerateSite(root, site, RecordName(id, typeName, out businessUnit), "", Convert.ToInt32(uploadFile.GetLCID(root)), false, false,
                    settings.GetValue("SPSSitesEntitySpecificTemplateInternalName" + typeName, settings.GetValue("SPSSitesRootTemplate")),
                    settings.GetValue("SPSSitesEntitySpecificDocLibName" + typeName, settings.GetValue("SPSSitesDocLibName")));
                // the site of a record made before: SharePoint answers that its address is in use
                if (result.ToLower() != "true" && result.IndexOf("already in use", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return "Error(SPSiteStrukturlink): " + result;
                }
                return root + "/" + site;
            }
            catch (Exception ex)
            {
                return "Error(SPSiteStrukturlink): " + ex.Message;
            }
        }

        private static void CreateFolder(SharePointDws dws, string url)
        {
            string result = dws.CreateFolder(url);
            if (result.StartsWith("<Error"))
            {
                throw new Exception(result);
            }
        }

        private static string SharePointServer(SettingsEntity settings)
        {
            return ("true".Equals(settings.GetValue("SPShttps"), StringComparison.OrdinalIgnoreCase) ? "https://" : "http://") + settings.GetValue("SPSServerName");
        }

        /// <summary>
        /// The SharePoint account as the config tool keeps it (the password encrypted with its key),
        /// else the program's own.
        /// </summary>
        private static ICredentials SharePointCredentials(SettingsEntity settings)
        {
            if (string.IsNullOrEmpty(settings.GetValue("SPSUser")))
            {
                return CredentialCache.DefaultCredentials;
            }
            return new NetworkCredential(settings.GetValue("SPSUser"), LicenseCryptography.Decrypt(settings.GetValue("SPSPassword"), "PASSWORD_PLACEHOLDER"), settings.GetValue("SPSDomain"));
        }

        /// <summary>
        /// The record's primary name without the characters a folder's name may not hold, and the
        /// business unit that owns the record (Guid.Empty where none does).
        /// </summary>
        private string RecordName(Guid inId, string inEntity, out Guid outBusinessUnit)
        {
            RetrieveEntityRequest request = new RetrieveEntityRequest();
            request.LogicalName = inEntity;
            request.EntityFilters = EntityFilters.Entity;
            string nameAttribute = ((RetrieveEntityResponse)connection.CrmCommunicator.Execute(request)).EntityMetadata.PrimaryNameAttribute;
            Entity record = connection.CrmCommunicator.Retrieve(inEntity, inId, new ColumnSet(true));
            EntityReference businessUnit = record.GetAttributeValue<EntityReference>("owningbusinessunit");
            outBusinessUnit = businessUnit == null ? Guid.Empty : businessUnit.Id;
            return new string((record.GetAttributeValue<string>(nameAttribute) ?? "").Where(c => "\\/:*?\"<>|{}".IndexOf(c) < 0).ToArray()).Trim();
        }
    }
}
