using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Xml.XPath;

using System.DirectoryServices;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

using ALVORIA.CrmDataProvider.AccessSecurity;


namespace MOSSUpload
{
    /// <summary>
    /// Summary description for UploadFile
    /// </summary>
    [WebService(Namespace = "http://sharepoint.microsoft.com/samples/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class UploadFile : WebService
    {

        SPWeb m_web;

        #region security
        [WebMethod]
        public string FileExists(string inSPServer, string path)
        {
            return SPSecurity.FileExists(inSPServer, path);
        }

		[WebMethod]
		public string GenerateSite(string inSPServer, string siteURL,
			string siteTitle, string siteDescription, int lcid, 
            Boolean useUniquePerm, Boolean convertIfThere,
            string spTemplate, string docLibName)
		{
			return SPSecurity.CreateSite(inSPServer, siteURL, siteTitle, siteDescription,
				lcid,  useUniquePerm, convertIfThere, spTemplate, docLibName);
		}


		[WebMethod]
		public string GetLCID(string inSPServer)
		{
			using SPSite siteObject = new SPSite(inSPServer);
			using SPWeb webObject = siteObject.OpenWeb();
			return webObject.Language.ToString();
		}

        /// <summary>
        /// Returns WebService Version Number
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string WebServiceVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        [WebMethod]
        public string GetNTAccountFromIdentifies(string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GetNTAccountFromIdentifies(inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean AddDocumentLibrarySecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermisson)
        {
            return SPSecurity.AddDocumentLibrarySecurity(inCompleteURL, inNTAccountOrCrmGUID, inPermisson);
        }

        [WebMethod]
        public Boolean AddFolderSecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermisson)
        {
            return SPSecurity.AddFolderSecurity(inCompleteURL, inNTAccountOrCrmGUID, inPermisson);
        }

        [WebMethod]
        public Boolean AddSecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermisson)
        {
            return SPSecurity.AddSecurity(inCompleteURL, inNTAccountOrCrmGUID, inPermisson);
        }

        [WebMethod]
        public Boolean GrantContribute(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantContribute(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean GrantContributeForDocumentLibrary(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantContributeForDocumentLibrary(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean GrantContributeForFolder(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantContributeForFolder(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean GrantDesign(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantDesign(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean GrantDesignForDocumentLibrary(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantDesignForDocumentLibrary(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean GrantDesignForFolder(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantDesignForFolder(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean GrantFullControl(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantFullControl(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean GrantFullControlForDocumentLibrary(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantFullControlForDocumentLibrary(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean GrantFullControlForFolder(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantFullControlForFolder(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean GrantRead(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantRead(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean GrantReadForDocumentLibrary(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantReadForDocumentLibrary(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean GrantReadForFolder(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.GrantReadForFolder(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public string InitiateDocumentLibrary(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.InitiateDocumentLibrary(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public string Initiate(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            return SPSecurity.Initiate(inCompleteURL, inNTAccountOrCrmGUID);
        }

        [WebMethod]
        public Boolean RemoveAllAccess(string inCompleteURL)
        {
            return SPSecurity.RemoveAllAccess(inCompleteURL);
        }

        [WebMethod]
        public Boolean RemoveAllAccessForDocumentLibrary(string inCompleteURL)
        {
            return SPSecurity.RemoveAllAccessForDocumentLibrary(inCompleteURL);
        }

        [WebMethod]
        public Boolean RemoveAllAccessForFolder(string inCompleteURL)
        {
            return SPSecurity.RemoveAllAccessForFolder(inCompleteURL);
        }

        [WebMethod]
        public Boolean RemoveDocumentLibrarySecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            return SPSecurity.RemoveDocumentLibrarySecurity(inCompleteURL, inNTAccountOrCrmGUID, inPermission);
        }

        [WebMethod]
        public Boolean RemoveFolderSecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            return SPSecurity.RemoveFolderSecurity(inCompleteURL, inNTAccountOrCrmGUID, inPermission);
        }
       
        [WebMethod]
        public Boolean RemoveSecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            return SPSecurity.RemoveSecurity(inCompleteURL, inNTAccountOrCrmGUID, inPermission);
        }

        #endregion

        #region files exchange
        /// <summary>
        /// Gets a file based on a URL, and checks the file back into the document library.
        /// </summary>
        /// <param name="fileUrl">The URL of the file to retrieve.</param>
        /// <param name="comments">The check-in comments.</param>
        [WebMethod]
        public void CheckIn(string fileUrl, string comments)
        {
            SPFile file = GetFile(fileUrl);
            file.CheckIn(comments);
        }


        /// <summary>
        /// Gets a file based on a URL, and returns information on the checked-out status of the file.
        /// </summary>
        /// <param name="fileUrl">The URL of the file to retrieve.</param>
        /// <returns>
        /// A string to indicate the checked-out status of the file. If the 
        /// file is not checked out, the method returns 'None'.
        /// </returns>
        [WebMethod]
        public string GetCheckOutStatus(string fileUrl)
        {
            SPFile file = GetFile(fileUrl);
            return file.CheckOutStatus.ToString();
        }

        /// <summary>
        /// Gets a file based on a URL, and checks out the file from the document library. 
        /// </summary>
        /// <param name="fileUrl">The URL of the file to retrieve.</param>
        /// <returns>An array of bytes (Base64-encoded) that contain the file.</returns>
        [WebMethod]
        public byte[] CheckOut(string fileUrl)
        {
            SPFile file = GetFile(fileUrl);
            file.CheckOut();
            return file.OpenBinary();
        }

        /// <summary>
        /// Gets a file based on a URL, and renounces the check-out of the file.
        /// </summary>
        /// <param name="fileUrl">The URL of the file.</param>
        [WebMethod]
        public void UndoCheckout(string fileUrl)
        {
            SPFile file = GetFile(fileUrl);
            file.UndoCheckOut();
        }

        /// <summary>
        /// Uploads file from the client workstation, write it into the specified folder, updates any optional matched
        /// fields and returns the newly created document library item title.
        /// </summary>
        /// <param name="fileName">Specify the name of the file being uploaded and saved (i.e. thedoc.txt)</param>
        /// <param name="fileContents">Byte array containing actual document</param>
        /// <param name="targetFolder">Document library folder where file is to be saved (i.e. thisFolder)</param>
        /// <param name="ItemName">Document library item/column field to update.  Use a pipe "|" to seperate multiple
        /// items</param>
        /// <param name="ItemValue">Item Column value to update the above column field with.  Use a pipe "|" to seperate multiple
        /// values.</param>
        /// <param name="Overwrite">True for Overwrite, False for no Overwrite</param>
        /// <returns>Returns created date and title of you document library record.</returns>
        [WebMethod()]
        public string UploadDocument(string fileName, byte[] fileContents, string targetFolder, string ItemName, string ItemValue, Boolean Overwrite)
        {
            f_debug("UploadDocument", true);
            if (fileContents == null)
            {
                return "Null Attachment";
            }
            try
            {
                SPFolder curFolder = targetWebSite.GetFolder(targetFolder);
                f_debug("UploadDocument Before Add", false);
                SPFile fileUpload = curFolder.Files.Add(fileName, fileContents, Overwrite);
                f_debug("UploadDocument After Add", false);
                //UPDATE Column Values Now
                try
                {
                    int Counter = 0;
                    foreach (string SingleItem in ItemName.Split('|'))
                    {
                        if (SingleItem.Length > 0)
                        {
                            fileUpload.Item[SingleItem] = ItemValue.Split('|')[Counter];
                        }
                        Counter++;
                    }

                    fileUpload.Item.Update();
                }
                catch (SPException spe)
                {
                    return "Error UploadDOcument(UpdateItems) SPException:" + spe.Message + "(" + spe.ErrorCode + ")";
                }
                catch (System.Exception se)
                {
                    return "Error UploadDOcument(UpdateItems) Exception:" + se.Message + "(" + se.StackTrace + ")";
                }
                return fileUpload.Title + " created " + fileUpload.TimeCreated.ToLongDateString();
            }
            catch (SPException spe)
            {
                return "Error UploadDOcument SPException:" + spe.Message + "(" + spe.ErrorCode + ")";
            }
            catch (System.Exception se)
            {
                return "Error UploadDOcument Exception:" + se.Message + "(" + se.StackTrace + ")";
            }
        }

        [WebMethod()]
        public string RenameFolder(string as_foldername, string as_newfoldername)
        {

            try
            {
                SPFolder curFolder = targetWebSite.GetFolder(as_foldername);
                curFolder.MoveTo(as_newfoldername);
            }
            catch (SPException spe)
            {
                return "Error RenameFolder SPException:" + spe.Message + "(" + spe.ErrorCode + ")";
            }
            catch (System.Exception se)
            {
                return "Error RenameFolder Exception:" + se.Message + "(" + se.StackTrace + ")";
            }
            return "true";
        }
        #endregion

        #region PRIVATES
        private SPWeb targetWebSite
        {
            get
            {
                if (m_web == null)
                {
                    // Attempt to get the context Web 
                    m_web = SPControl.GetContextWeb(Context);
                }
                return m_web;
            }
        }

        private SPFile GetFile(string fileUrl)
        {
            SPFile file = targetWebSite.GetFile(fileUrl);
            if (!file.Exists)
            {
                throw new System.IO.FileNotFoundException(string.Format("File {0} not found", fileUrl));
            }
            return file;
        }

        private void f_debug(string as_text, Boolean ab_create)
        {
        }
        #endregion
    }
}
