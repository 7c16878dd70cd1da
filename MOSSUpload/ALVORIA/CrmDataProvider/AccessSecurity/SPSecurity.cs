/*
 * Changes SharePoint permissions for one account on a folder or a document library, and adds
 * helpers that check for a file or create a sub-site. Callers pass either a full URL, which
 * SplitServerFromFolderURL cuts into a web URL and a path below that web, or the two parts already
 * separated. AddSecurity, RemoveSecurity and RemoveAllAccess try the folder route first, which
 * walks the path with TopLevelFolder and edits the folder's list item. If that fails they fall
 * back to the library route, which opens the list by name. Every worker catches its own errors,
 * returns a bool or a string, and logs through DebugMsg when the debug setting is on.
 */
using Microsoft.SharePoint;
using System;
using System.Configuration;
using System.IO;
using System.Web;

namespace ALVORIA.CrmDataProvider.AccessSecurity
{
    static public class SPSecurity
    {
        private enum SPUserPermissions
        {
            FullControl,
            Design,
            ManageHierarchy,
            Approve,
            Contribute,
            Read,
            RestrictedRead,
            ViewOnly
        }
        private enum SPGroupPermissions
        {
            Viewers,
            HomeOwners,
            HomeVisitors,
            HomeMembers,
            StyleResourceReaders,
            Designers,
            HierarchyManagers,
            Approvers,
            RestrictedReaders,
            QuickDeployUsers
        }

        /// <summary>
        /// Read from the debug key of the application settings on every access, so a changed config
        /// is picked up by the next call. Only the text true, in any letter case, turns debug on. A
        /// missing or empty key becomes false, and values such as yes or 1 also give false.
        /// </summary>
        public static bool DebugMode
        {
            get
            {
                string debugMode = ConfigurationManager.AppSettings["debug"];
                if (string.IsNullOrEmpty(debugMode))
                {
                    debugMode = "false";
                }
                // Lower-casing here makes the comparison case-insensitive, so True and TRUE both
                // match.
                debugMode = debugMode.ToLower();

                if (debugMode.ToLower() == "true")
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Appends one timestamped line to debug.log in the root folder of the current web
        /// application, and does nothing when DebugMode is off. Every other method calls it,
        /// including from inside its catch blocks. An exception thrown here therefore leaves that
        /// method instead of its usual false or error string.
        /// </summary>
        public static void DebugMsg(string as_text)
        {
            try
            {
                if (!DebugMode)
                {
                    return;
                }
                // Needs a live HTTP request, because MapPath goes through HttpContext.Current,
                // which is null outside a request. A call from outside a request with debug on
                // therefore ends in the wrapping catch below.
                string path = HttpContext.Current.Server.MapPath("~/") + "\\debug.log";
                try
                {
                    StreamWriter sw = null;

                    // The prefix uses a 24-hour clock with milliseconds after a colon, followed by
                    // three spaces before the text.
                    as_text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + "   " + as_text;
                    // AppendText keeps the earlier lines. CreateText is used only when the log
                    // does not exist yet.
                    if (File.Exists(path))
                    {
                        sw = File.AppendText(path);
                    }
                    else
                    {
                        sw = File.CreateText(path);
                    }
                    // The writer is flushed and closed on every call, so the file is not held open
                    // between messages and each line is written out before the method returns.
                    sw.WriteLine(as_text);
                    sw.Flush();
                    sw.Close();
                }
                catch (Exception ex)
                {
                    // Any write failure is rethrown as a plain Exception whose message carries a
                    // fixed prefix. The outer catch wraps it again, so such a message shows the
                    // prefix twice.
                    throw new Exception("ARGH2" + ex.Message);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ARGH2" + ex.Message);
            }
        }

        #region Exposing methods
        /// <summary>
        /// GrantFullControl gives the user full control access to the specified folder. The folder may also be the URL to a doc lib
        /// Expected input is an URL to a folder containing the complete path. A doc lib URL is also accepted
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server or URL to a doc lib</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantFullControl(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantFullControl(spServer, inCompleteURL, inNTAccountOrCrmGUID);
        }
        /// <summary>
        /// GrantFullControl gives the user full control access to the specified folder. The folder may also be the URL to a doc lib
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantFullControl(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID)
        {
            // DebugMsg returns early on its own when debugging is off. This outer check only saves
            // building the message text, and the same pattern recurs in every method below.
            if (DebugMode)
            {
                DebugMsg("[GrantFullControl] Start");
            }
            // The literal must exactly match a case in the permission switch of AddFolderSecurity
            // and AddDocumentLibrarySecurity, including the space. Full Control maps to the
            // Administrator role type.
            bool retVal = AddSecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, "Full Control");
            if (DebugMode)
            {
                DebugMsg("[GrantFullControl] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantFullControl] End");
            }
            return retVal;
        }
        /// <summary>
        /// GrantContribute gives the user contribute access to the specified folder. The folder may also be the URL to a doc lib
        /// Expected input is an URL to a folder containing the complete path. A doc lib URL is also accepted
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server or URL to a doc lib</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantContribute(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            // Same split as in GrantFullControl. If the URL does not start with http, the server
            // becomes an error text that no SPSite can open, and the overload below ends with
            // false.
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantContribute(spServer, inCompleteURL, inNTAccountOrCrmGUID);            
        }
        /// <summary>
        /// GrantContribute gives the user contribute access to the specified folder. The folder may also be the URL to a doc lib
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantContribute(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[GrantContribute] Start");
            }
            // Contribute maps to the Contributor role type. The grant is added alongside the
            // assignments the target already has or copies from its parent; it does not replace
            // them.
            bool retVal = AddSecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, "Contribute");
            if (DebugMode)
            {
                DebugMsg("[GrantContribute] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantContribute] End");
            }
            return retVal;
        }
        /// <summary>
        /// GrantDesign gives the user design access to the specified folder. The folder may also be the URL to a doc lib
        /// Expected input is an URL to a folder containing the complete path. A doc lib URL is also accepted
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server or URL to a doc lib</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantDesign(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            // All full-URL overloads depend on SplitServerFromFolderURL finding a document library
            // among the parts of the path. See that method for what happens when no part matches.
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantDesign(spServer, inCompleteURL, inNTAccountOrCrmGUID);
        }
        /// <summary>
        /// GrantDesign gives the user design access to the specified folder. The folder may also be the URL to a doc lib
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantDesign(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[GrantDesign] Start");
            }
            // Design maps to the WebDesigner role type in both permission switches.
            bool retVal = AddSecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, "Design");
            if (DebugMode)
            {
                DebugMsg("[GrantDesign] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantDesign] End");
            }
            return retVal;
        }
        /// <summary>
        /// GrantRead gives the user read access to the specified folder. The folder may also be the URL to a doc lib
        /// Expected input is an URL to a folder containing the complete path. A doc lib URL is also accepted
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server or URL to a doc lib</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantRead(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            // Read grants take the same folder-then-library path through AddSecurity as the other
            // Grant methods.
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantRead(spServer, inCompleteURL, inNTAccountOrCrmGUID);
        }
        /// <summary>
        /// GrantRead gives the user read access to the specified folder. The folder may also be the URL to a doc lib
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantRead(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[GrantRead] Start");
            }
            // Read maps to the Reader role type. The result is whatever AddSecurity returned: true
            // only when the folder route or the library route completed.
            bool retVal = AddSecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, "Read");
            if (DebugMode)
            {
                DebugMsg("[GrantRead] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantRead] End");
            }
            return retVal;
        }

        /// <summary>
        /// RemoveAllAccess removes access for all users to the specified direcotry. The directory may also be an URL to a document library
        /// Expected input is an URL to a folder containing the complete path. A doc lib URL is also accepted
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server or URL to a doc lib</param>
        public static bool RemoveAllAccess(string inCompleteURL)
        {
            // No identity is spared here, so both routes below receive an empty excluded identity.
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return RemoveAllAccess(spServer, inCompleteURL);
        }
        /// <summary>
        /// RemoveAllAccess removes access for all users to the specified direcotry. The directory may also be an URL to a document library
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        public static bool RemoveAllAccess(string inSPServer, string inDirectoryURL)
        {
            if (DebugMode)
            {
                DebugMsg("[RemoveAllAccess] Start");
            }
            // The folder route runs first. It returns false when TopLevelFolder cannot resolve the
            // path, when the folder does not exist, or on any SharePoint error, and only then is
            // the library route tried.
            bool retVal = RemoveAllAccessForFolder(inSPServer, inDirectoryURL, "");
            if (!retVal)
            {
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccess] Did not work for Folder, try DocumentLibrary. Retval: " + retVal.ToString());
                }
                // The library route reads the same relative path as a list name. It can only
                // succeed when that path names a library of the web, such as Docs rather than
                // Docs/Folder1. Changes the folder route made before failing stay in place.
                retVal = RemoveAllAccessForDocumentLibrary(inSPServer, inDirectoryURL, "");
                if (retVal)
                {
                    if (DebugMode)
                    {
                        DebugMsg("[RemoveAllAccess] Was a DocumentLibrary. Retval: " + retVal.ToString());
                    }
                }
                else
                {
                    if (DebugMode)
                    {
                        DebugMsg("[RemoveAllAccess] More severe Error. Retval: " + retVal.ToString());
                    }
                }
            }

            if (DebugMode)
            {
                DebugMsg("[RemoveAllAccess] End");
            }
            return retVal;
        }
        /// <summary>
        /// RemoveSecurity removes the access for the specified user and permission to the folder
        /// Expected input is an URL to a folder containing the complete path. A doc lib URL is also accepted
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server or URL to a doc lib</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The name of the Permission to be removed, e.g. Read, Contribute or Full Control</param>
        public static bool RemoveSecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return RemoveSecurity(spServer, inCompleteURL, inNTAccountOrCrmGUID, inPermission);
        }
        /// <summary>
        /// RemoveSecurity removes the access for the specified user and permission to the folder
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The name of the Permission to be removed, e.g. Read, Contribute or Full Control</param>
        ///<returns>True if updated, else false</returns>
        public static bool RemoveSecurity(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            if (DebugMode)
            {
                DebugMsg("[RemoveSecurity] Start");
            }
            // Removal treats inPermission as a role definition name and looks it up by name in the
            // web, not through the four-keyword switch used when adding. The text must therefore
            // match a role definition name exactly.
            bool retVal = RemoveFolderSecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, inPermission);
            if (!retVal)
            {
                if (DebugMode)
                {
                    DebugMsg("[RemoveSecurity] Did not work for Folder, try DocumentLibrary. Retval: " + retVal.ToString());
                }
                // Reached after any exception inside RemoveFolderSecurity, whether from an unknown
                // role name, an unknown user or an unresolved folder path. The library route then
                // gets the same arguments.
                retVal = RemoveDocumentLibrarySecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, inPermission);
                if (retVal)
                {
                    if (DebugMode)
                    {
                        DebugMsg("[RemoveSecurity] Was a DocumentLibrary. Retval: " + retVal.ToString());
                    }
                }
                else
                {
                    if (DebugMode)
                    {
                        DebugMsg("[RemoveSecurity] More severe Error. Retval: " + retVal.ToString());
                    }
                }
            }

            if (DebugMode)
            {
                DebugMsg("[RemoveSecurity] End");
            }
            return retVal;
        }
        /// <summary>
        /// AddSecurity adds the access for the specified user and permission to the folder
        /// Expected input is an URL to a folder containing the complete path. A doc lib URL is also accepted
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server or URL to a doc lib</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The Permission to be added: Read, Contribute, Design or Full Control</param>
        public static bool AddSecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            // After the split, the server part is the web URL that the library route opens with
            // SPSite and OpenWeb. The path part is what the folder route walks.
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return AddSecurity(spServer, inCompleteURL, inNTAccountOrCrmGUID, inPermission);
        }
        /// <summary>
        /// AddSecurity adds the access for the specified user and permission to the folder
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The Permission to be added: Read, Contribute, Design or Full Control</param>
        public static bool AddSecurity(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            if (DebugMode)
            {
                DebugMsg("[AddSecurity] Start");
            }
            // Folder route first: it breaks inheritance on the folder item with copied assignments
            // and adds one role assignment for the user.
            bool retVal = AddFolderSecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, inPermission);
            if (!retVal)
            {
                if (DebugMode)
                {
                    DebugMsg("[AddSecurity] Did not work for Folder, try DocumentLibrary. Retval: " + retVal.ToString());
                }
                // Reached after any failure of the folder route, including a path that
                // TopLevelFolder cannot walk. If this also fails, false is returned and only the
                // debug log shows which step threw.
                retVal = AddDocumentLibrarySecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, inPermission);
                if (retVal)
                {
                    if (DebugMode)
                    {
                        DebugMsg("[AddSecurity] Was a DocumentLibrary. Retval: " + retVal.ToString());
                    }
                }
                else
                {
                    if (DebugMode)
                    {
                        DebugMsg("[AddSecurity] More severe Error. Retval: " + retVal.ToString());
                    }
                }
            }

            if (DebugMode)
            {
                DebugMsg("[AddSecurity] End");
            }
            return retVal;
        }
        #endregion

        #region Internal Use Folder
        /// <summary>
        /// GrantFullControlForFolder gives the user full control access to the specified folder.
        /// Expected input is an URL to a folder containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantFullControlForFolder(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            // The ForFolder variants have no library fallback, so false means the folder route
            // alone failed.
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantFullControlForFolder(spServer, inCompleteURL, inNTAccountOrCrmGUID);
        }
        /// <summary>
        /// GrantFullControlForFolder gives the user full control access to the specified folder.
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantFullControlForFolder(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[GrantFullControlForFolder] Start");
            }
            // Goes straight to AddFolderSecurity, unlike GrantFullControl, which goes through
            // AddSecurity and can fall back to the library.
            bool retVal = AddFolderSecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, "Full Control");
            if (DebugMode)
            {
                DebugMsg("[GrantFullControlForFolder] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantFullControlForFolder] End");
            }
            return retVal;
        }
        /// <summary>
        /// GrantContributeForFolder gives the user contribute access to the specified folder.
        /// Expected input is an URL to a folder containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantContributeForFolder(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantContributeForFolder(spServer, inCompleteURL, inNTAccountOrCrmGUID);
        }
        /// <summary>
        /// GrantContributeForFolder gives the user contribute access to the specified folder.
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantContributeForFolder(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[GrantContributeForFolder] Start");
            }
            // Contribute is mapped to the Contributor role type inside AddFolderSecurity.
            bool retVal = AddFolderSecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, "Contribute");
            if (DebugMode)
            {
                DebugMsg("[GrantContributeForFolder] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantContributeForFolder] End");
            }
            return retVal;
        }
        /// <summary>
        /// GrantDesignForFolder gives the user design access to the specified folder.
        /// Expected input is an URL to a folder containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantDesignForFolder(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantDesignForFolder(spServer, inCompleteURL, inNTAccountOrCrmGUID);
        }
        /// <summary>
        /// GrantDesignForFolder gives the user design access to the specified folder.
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantDesignForFolder(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[GrantDesignForFolder] Start");
            }
            bool retVal = AddFolderSecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, "Design");
            if (DebugMode)
            {
                DebugMsg("[GrantDesignForFolder] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantDesignForFolder] End");
            }
            return retVal;
        }
        /// <summary>
        /// GrantReadForFolder gives the user read access to the specified folder.
        /// Expected input is an URL to a folder containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantReadForFolder(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantReadForFolder(spServer, inCompleteURL, inNTAccountOrCrmGUID);
        }
        /// <summary>
        /// GrantReadForFolder gives the user read access to the specified folder.
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantReadForFolder(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[GrantReadForFolder] Start");
            }
            bool retVal = AddFolderSecurity(inSPServer, inDirectoryURL, inNTAccountOrCrmGUID, "Read");
            if (DebugMode)
            {
                DebugMsg("[GrantReadForFolder] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantReadForFolder] End");
            }
            return retVal;
        }

        /// <summary>
        /// RemoveAllAccessForFolder removes access for all users to the specified direcotry.
        /// Expected input is an URL to a folder containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server</param>
        public static bool RemoveAllAccessForFolder(string inCompleteURL)
        {
            // With one argument no user is spared. Call the three-argument overload to keep one
            // user's assignment.
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return RemoveAllAccessForFolder(spServer, inCompleteURL, "");
        }
        /// <summary>
        /// RemoveAllAccessForFolder removes access for all users to the specified direcotry.
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        public static bool RemoveAllAccessForFolder(string inSPServer, string inDirectoryURL, string exludingNTAccountOrCrmGUID)
        {
            // Removes, from the folder item, the role assignments of every user and group of the
            // folder's web, optionally keeping one user. Returns true only when the folder exists
            // and Update has run. A missing folder or any error gives false.
            try
            {
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessForFolder] Start");
                    DebugMsg("[RemoveAllAccessForFolder] Destination: " + inDirectoryURL);
                }
                // TopLevelFolder leaves the site and web of the returned folder open. The two
                // using declarations below take them over and dispose them, web first and then
                // site, on every exit path. If the folder is null, the next line throws and the
                // catch returns false.
                SPFolder spTLFolder = TopLevelFolder(inSPServer, inDirectoryURL);
                using SPSite spSite = spTLFolder.ParentWeb.Site;
                using SPWeb spWeb = spTLFolder.ParentWeb;
                SPUser excludingUser = null;
                try
                {
                    if (DebugMode)
                    {
                        DebugMsg("[RemoveAllAccessForFolder] Search for exluded User");
                    }
                    // The excluded user is looked up in the web's Users collection with the
                    // identity passed through unchanged. The library route searches SiteUsers
                    // instead. A failed lookup is swallowed and leaves excludingUser null, so no
                    // user is spared.
                    excludingUser = spTLFolder.Item.Web.Users[GetNTAccountFromIdentifies(exludingNTAccountOrCrmGUID)];
                }
                catch (Exception exu)
                {
                    excludingUser = null;
                    if (DebugMode)
                    {
                        DebugMsg("[RemoveAllAccessForFolder] Excluded User could not be found");
                    }
                }
                // Exists is checked only after the lookups above. When it is false, the method
                // logs and falls through to false without touching permissions.
                if (spTLFolder.Exists)
                {
                    if (DebugMode)
                    {
                        DebugMsg("[RemoveAllAccessForFolder] Folder Exists");
                    }
                    // Unsafe updates are allowed on the web before any write, so the changes are
                    // accepted even without request validation, for example from a GET request.
                    spTLFolder.Item.Web.AllowUnsafeUpdates = true;

                    if (DebugMode)
                    {
                        DebugMsg("[RemoveAllAccessForFolder] Break Role Inheritance");
                    }
                    // Passing false gives the item unique permissions without copying the parent's
                    // assignments, so it starts without the inherited ones. The loops below then
                    // clear what remains for the web's principals.
                    spTLFolder.Item.BreakRoleInheritance(false);

                    if (DebugMode)
                    {
                        DebugMsg("[RemoveAllAccessForFolder] Remove User Access");
                    }
                    // Only principals listed in the web's Users and Groups are removed, so an
                    // assignment held by any other principal stays on the item. The excluded user
                    // is compared by ID, and a match keeps that user's assignment.
                    foreach (SPUser groupMember in spTLFolder.Item.Web.Users)
                    {
                        //Check for exlcuded user: don't remove
                        if (excludingUser == null || excludingUser.ID != groupMember.ID)
                        {
                            if (DebugMode)
                            {
                                DebugMsg("[RemoveAllAccessForFolder] Remove User: " + groupMember.Name);
                            }
                            // The assignment object is built only to reach its Member, the
                            // principal whose assignment Remove deletes from the item.
                            SPRoleAssignment roleAssignment = new SPRoleAssignment(groupMember);
                            spTLFolder.Item.RoleAssignments.Remove(roleAssignment.Member);
                        }
                    }

                    if (DebugMode)
                    {
                        DebugMsg("[RemoveAllAccessForFolder] Remove Group Access");
                    }
                    // Groups are removed with no exclusion. A user whose access comes only through
                    // a group loses it even when that user was named as excluded.
                    foreach (SPGroup group in spTLFolder.Item.Web.Groups)
                    {
                        if (DebugMode)
                        {
                            DebugMsg("[RemoveAllAccessForFolder] Remove Group: " + group.Name);
                        }
                        SPRoleAssignment roleAssignment = new SPRoleAssignment(group);
                        spTLFolder.Item.RoleAssignments.Remove(roleAssignment.Member);
                    }

                    spTLFolder.Update();
                    if (DebugMode)
                    {
                        DebugMsg("[RemoveAllAccessForFolder] End");
                    }
                    return true;
                }
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessForFolder] End");
                }
            }
            catch (Exception ex)
            {
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessForFolder] Error: " + ex.Message);
                }
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessForFolder] StackTrace: " + ex.StackTrace);
                }
            }
            return false;
        }
        /// <summary>
        /// RemoveFolderSecurity removes the access for the specified user and permission to the folder
        /// Expected input is an URL to a folder containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The name of the Permission to be removed, e.g. Read, Contribute or Full Control</param>
        public static bool RemoveFolderSecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return RemoveFolderSecurity(spServer, inCompleteURL, inNTAccountOrCrmGUID, inPermission);
        }
        /// <summary>
        /// RemoveFolderSecurity removes the access for the specified user and permission to the folder
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The name of the Permission to be removed, e.g. Read, Contribute or Full Control</param>
        public static bool RemoveFolderSecurity(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            // Removes one role definition binding from the user's assignment on the folder item.
            // Inheritance is broken first with copied assignments, so a user who had the role only
            // through inheritance gets a local copy it can be removed from.
            try
            {
                if (DebugMode)
                {
                    DebugMsg("[RemoveFolderSecurity] Start");
                }
                // Same folder resolution and disposal as in RemoveAllAccessForFolder. A null
                // folder throws on the next line and yields false.
                SPFolder spFolder = TopLevelFolder(inSPServer, inDirectoryURL);
                using SPSite spSite = spFolder.ParentWeb.Site;
                using SPWeb spWeb = spFolder.ParentWeb;
                if (DebugMode)
                {
                    DebugMsg("[RemoveFolderSecurity]" + spFolder.ContainingDocumentLibrary.ToString() + "   " + spFolder.UniqueId.ToString());
                }

                spFolder.Item.Web.AllowUnsafeUpdates = true;

                if (DebugMode)
                {
                    DebugMsg("[RemoveFolderSecurity] Break Role Inheritance");
                }
                spFolder.Item.BreakRoleInheritance(true);

                // inPermission is used as a role definition name in the web's RoleDefinitions. A
                // name that cannot be found ends in the catch with false.
                SPRoleDefinition spRoleDef = spFolder.Item.Web.RoleDefinitions[inPermission];
                if (DebugMode)
                {
                    DebugMsg("[RemoveFolderSecurity] Role: " + spRoleDef.Name);
                }
                // SiteUsers is searched with the identity unchanged by GetNTAccountFromIdentifies.
                // It must therefore be a login name already known to the site collection.
                SPUser spUser = spFolder.Item.Web.SiteUsers[GetNTAccountFromIdentifies(inNTAccountOrCrmGUID)];
                if (DebugMode)
                {
                    DebugMsg("[RemoveFolderSecurity] User: " + spUser.Name);
                }
                // The method relies on the user holding a direct assignment on the item. Access
                // that comes only through a group is not reached by this lookup.
                SPRoleAssignment spRoleAssignment = spFolder.Item.RoleAssignments.GetAssignmentByPrincipal(spUser);
                if (DebugMode)
                {
                    DebugMsg("[RemoveFolderSecurity] RoleAssignment");
                }
                spRoleAssignment.RoleDefinitionBindings.Remove(spRoleDef);
                if (DebugMode)
                {
                    DebugMsg("[RemoveFolderSecurity] Add Role");
                }
                // The assignment is updated before the folder so that the removed binding is
                // written.
                spRoleAssignment.Update();

                if (DebugMode)
                {
                    DebugMsg("[RemoveFolderSecurity] Update Folder");
                }
                spFolder.Update();
                if (DebugMode)
                {
                    DebugMsg("[RemoveFolderSecurity] End");
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errors in this method are logged under the AddDirectorySecurity tag. The
                // exception is not rethrown, so callers see only false.
                if (DebugMode)
                {
                    DebugMsg("[AddDirectorySecurity] Error: " + ex.Message);
                }
                if (DebugMode)
                {
                    DebugMsg("[AddDirectorySecurity] StackTrace: " + ex.StackTrace);
                }
            }
            return false;
        }
        /// <summary>
        /// AddFolderSecurity adds the access for the specified user and permission to the folder
        /// Expected input is an URL to a folder containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The Permission to be added: Read, Contribute, Design or Full Control</param>
        public static bool AddFolderSecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return AddFolderSecurity(spServer, inCompleteURL, inNTAccountOrCrmGUID, inPermission);
        }
        /// <summary>
        /// AddFolderSecurity adds the access for the specified user and permission to the folder
        /// Expected input is the server address string and an URL to a folder (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the folder from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The Permission to be added: Read, Contribute, Design or Full Control</param>
        public static bool AddFolderSecurity(string inSPServer, string inDirectoryURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            // Adds one role assignment for the user on the folder item, choosing the role by
            // mapping inPermission to a built-in role type of the web. Returns true after Update
            // succeeds, and false on any failure, including a path TopLevelFolder could not walk.
            try
            {
                if (DebugMode)
                {
                    DebugMsg("[AddFolderSecurity] Start");
                }
                SPFolder spFolder = TopLevelFolder(inSPServer, inDirectoryURL);
                using SPSite spSite = spFolder.ParentWeb.Site;
                using SPWeb spWeb = spFolder.ParentWeb;
                if (DebugMode)
                {
                    DebugMsg("[AddFolderSecurity] " + spFolder.ContainingDocumentLibrary.ToString() + "   " + spFolder.UniqueId.ToString());
                }

                spFolder.Item.Web.AllowUnsafeUpdates = true;

                if (DebugMode)
                {
                    DebugMsg("[AddFolderSecurity] Break Role Inheritance");
                }
                // True copies the parent's assignments onto the item as it becomes unique.
                // Existing access is kept and the new assignment is added on top.
                spFolder.Item.BreakRoleInheritance(true);

                // Matching is exact and case-sensitive: Full Control, Read, Contribute and Design.
                // Any other text, such as read or FullControl, leaves this new, unsaved definition
                // as the one bound below.
                SPRoleDefinition spRoleDef = new SPRoleDefinition();
                switch (inPermission)
                {
                    case "Full Control":
                        // GetByType returns this web's own definition for each built-in type, so
                        // the role name logged below is whatever the web calls it.
                        spRoleDef = spFolder.Item.Web.RoleDefinitions.GetByType(SPRoleType.Administrator);
                        break;
                    case "Read":
                        spRoleDef = spFolder.Item.Web.RoleDefinitions.GetByType(SPRoleType.Reader);
                        break;
                    case "Contribute":
                        spRoleDef = spFolder.Item.Web.RoleDefinitions.GetByType(SPRoleType.Contributor);
                        break;
                    case "Design":
                        spRoleDef = spFolder.Item.Web.RoleDefinitions.GetByType(SPRoleType.WebDesigner);
                        break;
                    default:
                        break;
                }
                if (DebugMode)
                {
                    DebugMsg("[AddFolderSecurity] Role: " + spRoleDef.Name);
                }
                // The user must already exist among the site collection's users. The text is
                // looked up as given, so a GUID only works if it is itself a login name there.
                SPUser spUser = spFolder.Item.Web.SiteUsers[GetNTAccountFromIdentifies(inNTAccountOrCrmGUID)];
                if (DebugMode)
                {
                    DebugMsg("[AddFolderSecurity] User: " + spUser.Name);
                }
                // A fresh assignment for the user carries only the chosen definition. Adding it to
                // the item's RoleAssignments is what grants the access, and the folder update
                // follows.
                SPRoleAssignment spRoleAssignment = new SPRoleAssignment(spUser);
                if (DebugMode)
                {
                    DebugMsg("[AddFolderSecurity] RoleAssignment");
                }
                spRoleAssignment.RoleDefinitionBindings.Add(spRoleDef);
                if (DebugMode)
                {
                    DebugMsg("[AddFolderSecurity] Add Role");
                }
                spFolder.Item.RoleAssignments.Add(spRoleAssignment);

                if (DebugMode)
                {
                    DebugMsg("[AddFolderSecurity] Update Folder");
                }
                spFolder.Update();
                if (DebugMode)
                {
                    DebugMsg("[AddFolderSecurity] End");
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errors use the same AddDirectorySecurity tag as in RemoveFolderSecurity, and
                // nothing is rethrown.
                if (DebugMode)
                {
                    DebugMsg("[AddDirectorySecurity] Error: " + ex.Message);
                }
                if (DebugMode)
                {
                    DebugMsg("[AddDirectorySecurity] StackTrace: " + ex.StackTrace);
                }
            }
            return false;
        }
        #endregion

        #region Internal use DocLib
        /// <summary>
        /// GrantFullControlForDocumentLibrary gives the user full control access to the specified document library.
        /// Expected input is an URL to a dicument library containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a document library with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantFullControlForDocumentLibrary(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            // DocumentLibrary wrappers: the split gives the web URL and the library path, which
            // the worker reads as a list name.
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantFullControlForDocumentLibrary(spServer, inCompleteURL, inNTAccountOrCrmGUID);
        }
        /// <summary>
        /// GrantFullControlForDocumentLibrary gives the user full control access to the specified document library.
        /// Expected input is the server address string and an URL to a document library (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the document library from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantFullControlForDocumentLibrary(string inSPServer, string inDocLibURL, string inNTAccountOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[GrantFullControlForDocumentLibrary] Start");
            }
            // No folder attempt is made, so the library route alone decides the result.
            bool retVal = AddDocumentLibrarySecurity(inSPServer, inDocLibURL, inNTAccountOrCrmGUID, "Full Control");
            if (DebugMode)
            {
                DebugMsg("[GrantFullControlForDocumentLibrary] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantFullControlForDocumentLibrary] End");
            }
            return retVal;
        }
        /// <summary>
        /// GrantContributeForDocumentLibrary gives the user contribute access to the specified document library.
        /// Expected input is an URL to a dicument library containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a document library with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantContributeForDocumentLibrary(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantContributeForDocumentLibrary(spServer, inCompleteURL, inNTAccountOrCrmGUID);
        }
        /// <summary>
        /// GrantContributeForDocumentLibrary gives the user contribute access to the specified document library.
        /// Expected input is the server address string and an URL to a document library (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the document library from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantContributeForDocumentLibrary(string inSPServer, string inDocLibURL, string inNTAccountOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[GrantContributeForDocumentLibrary] Start");
            }
            bool retVal = AddDocumentLibrarySecurity(inSPServer, inDocLibURL, inNTAccountOrCrmGUID, "Contribute");
            if (DebugMode)
            {
                DebugMsg("[GrantContributeForDocumentLibrary] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantContributeForDocumentLibrary] End");
            }
            return retVal;
        }
        /// <summary>
        /// GrantDesignForDocumentLibrary gives the user design access to the specified document library.
        /// Expected input is an URL to a dicument library containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a document library with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantDesignForDocumentLibrary(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantDesignForDocumentLibrary(spServer, inCompleteURL, inNTAccountOrCrmGUID);
        }
        /// <summary>
        /// GrantDesignForDocumentLibrary gives the user design access to the specified document library.
        /// Expected input is the server address string and an URL to a document library (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the document library from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantDesignForDocumentLibrary(string inSPServer, string inDocLibURL, string inNTAccountOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[GrantDesignForDocumentLibrary] Start");
            }
            bool retVal = AddDocumentLibrarySecurity(inSPServer, inDocLibURL, inNTAccountOrCrmGUID, "Design");
            if (DebugMode)
            {
                DebugMsg("[GrantDesignForDocumentLibrary] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantDesignForDocumentLibrary] End");
            }
            return retVal;
        }
        /// <summary>
        /// GrantReadForDocumentLibrary gives the user read access to the specified document library.
        /// Expected input is an URL to a dicument library containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a document library with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantReadForDocumentLibrary(string inCompleteURL, string inNTAccountOrCrmGUID)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return GrantReadForDocumentLibrary(spServer, inCompleteURL, inNTAccountOrCrmGUID);
        }
        /// <summary>
        /// GrantReadForDocumentLibrary gives the user read access to the specified document library.
        /// Expected input is the server address string and an URL to a document library (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the document library from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static bool GrantReadForDocumentLibrary(string inSPServer, string inDocLibURL, string inNTAccountOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[GrantReadForDocumentLibrary] Start");
            }
            bool retVal = AddDocumentLibrarySecurity(inSPServer, inDocLibURL, inNTAccountOrCrmGUID, "Read");
            if (DebugMode)
            {
                DebugMsg("[GrantReadForDocumentLibrary] Return: " + retVal.ToString());
            }
            if (DebugMode)
            {
                DebugMsg("[GrantReadForDocumentLibrary] End");
            }
            return retVal;
        }

        /// <summary>
        /// RemoveAllAccessForDocumentLibrary removes access for all users to the specified document library.
        /// Expected input is an URL to a dicument library containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a document library with server</param>
        public static bool RemoveAllAccessForDocumentLibrary(string inCompleteURL)
        {
            // With one argument no user is spared. The two-argument overload below takes an
            // identity to keep.
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return RemoveAllAccessForDocumentLibrary(spServer, inCompleteURL, "");
        }/// <summary>
        /// RemoveAllAccessForDocumentLibrary removes access for all users to the specified document library.
        /// Expected input is an URL to a dicument library containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a document library with server</param>
        public static bool RemoveAllAccessForDocumentLibrary(string inCompleteURL, string exludingNTAccountOrCrmGUID)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return RemoveAllAccessForDocumentLibrary(spServer, inCompleteURL, exludingNTAccountOrCrmGUID);
        }
        /// <summary>
        /// RemoveAllAccessForDocumentLibrary removes access for all users to the specified document library.
        /// Expected input is the server address string and an URL to a document library (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the document library from the root without the server, e.g. /sites/documents/library</param>
        public static bool RemoveAllAccessForDocumentLibrary(string inSPServer, string inDocLibURL, string exludingNTAccountOrCrmGUID)
        {
            // Removes every role assignment from the library except the one held by the excluded
            // user, if that user was found. Returns true after Update. Returns false on any
            // failure, such as a server URL that cannot be opened or a path that is not a list
            // name.
            try
            {
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessLibrary] Start");
                    DebugMsg("[RemoveAllAccessLibrary] Destination: " + inDocLibURL);
                }
                using SPSite spSite = new SPSite(inSPServer);
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessLibrary] Open Web");
                }
                using SPWeb spWeb = spSite.OpenWeb();
                // Set on the opened web before any change, for the same reason as in the folder
                // route. The setting belongs to this SPWeb object only.
                spWeb.AllowUnsafeUpdates = true;
                // The list is found by name in the web's Lists collection, and the cast expects a
                // document library. Any other list type throws at the cast, which leads to false.
                SPDocumentLibrary spDocLib = (SPDocumentLibrary)spWeb.Lists[inDocLibURL];
                SPUser excludingUser = null;
                try
                {
                    // The excluded user is searched in SiteUsers, the whole site collection. A
                    // failure is swallowed and means no one is spared.
                    excludingUser = spWeb.SiteUsers[GetNTAccountFromIdentifies(exludingNTAccountOrCrmGUID)];
                }
                catch (Exception exu)
                {
                }

                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessLibrary] Break Role Inheritance");
                }
                // copied, so that the excluded user keeps an inherited access
                spDocLib.BreakRoleInheritance(true);

                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessLibrary] Remove User Access");
                }

                // Index of the last assignment. The next log line labels it a count, so a library
                // with three assignments logs 2.
                int idx = spDocLib.RoleAssignments.Count - 1;
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessLibrary] Remove User Access Count: " + idx.ToString());
                }
                // Walking from the last index down keeps each removal from shifting the entries
                // still to be visited. For example, with A, X and B where X is excluded: index 2
                // removes B, index 1 skips X, index 0 removes A, and only X is left.
                for (int intCount = idx; intCount >= 0; intCount--)
                {
                    if (DebugMode)
                    {
                        DebugMsg("[RemoveAllAccessLibrary] Remove User Access: " + spDocLib.RoleAssignments[intCount].Member.Name.ToString());
                    }
                    // Users and groups are compared by the same ID property, so only the principal
                    // whose ID equals the excluded user's survives.
                    if (excludingUser == null || spDocLib.RoleAssignments[intCount].Member.ID != excludingUser.ID)
                    {
                        spDocLib.RoleAssignments.Remove(intCount);
                    }
                }
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessLibrary] Update DocumentLibrary");
                }
                spDocLib.Update();
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessLibrary] End");
                }
                return true;
            }
            catch (Exception ex)
            {
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessLibrary] Error: " + ex.Message);
                }
                if (DebugMode)
                {
                    DebugMsg("[RemoveAllAccessLibrary] StackTrace: " + ex.StackTrace);
                }
            }
            return false;
        }
        /// <summary>
        /// RemoveDocumentLibrarySecurity removes the access for the specified user and permission to the document library
        /// Expected input is an URL to a dicument library containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a document library with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The name of the Permission to be removed, e.g. Read, Contribute or Full Control</param>
        public static bool RemoveDocumentLibrarySecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return RemoveDocumentLibrarySecurity(spServer, inCompleteURL, inNTAccountOrCrmGUID, inPermission);
        }
        /// <summary>
        /// RemoveDocumentLibrarySecurity removes the access for the specified user and permission to the document library
        /// Expected input is the server address string and an URL to a document library (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the document library from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The name of the Permission to be removed, e.g. Read, Contribute or Full Control</param>
        public static bool RemoveDocumentLibrarySecurity(string inSPServer, string inDocLibURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            // Removes one named role definition binding from the user's assignment on the library.
            // Inheritance is broken first with copied assignments, so inherited access can be
            // edited locally.
            try
            {
                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] Start");
                    DebugMsg("[RemoveDocumentLibrarySecurity] Destination: " + inDocLibURL);
                }
                using SPSite spSite = new SPSite(inSPServer);
                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] Open Web");
                }
                using SPWeb spWeb = spSite.OpenWeb();
                spWeb.AllowUnsafeUpdates = true;
                SPDocumentLibrary spDocLib = (SPDocumentLibrary)spWeb.Lists[inDocLibURL];

                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] Remove User Access");
                }
                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] Break Role Inheritance");
                }
                spDocLib.BreakRoleInheritance(true);

                // The role definition is looked up by name, not through the four-keyword switch
                // the add methods use, so inPermission must be a role definition name of this web.
                SPRoleDefinition spRoleDef = spWeb.RoleDefinitions[inPermission];
                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] Role: " + spRoleDef.Name);
                }
                SPUser spUser = spWeb.SiteUsers[GetNTAccountFromIdentifies(inNTAccountOrCrmGUID)];
                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] User: " + spUser.Name);
                }
                // Requires a direct assignment for the user on the library, possibly one just
                // copied when inheritance was broken.
                SPRoleAssignment spRoleAssignment = spDocLib.RoleAssignments.GetAssignmentByPrincipal(spUser);
                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] RoleAssignment");
                }
                spRoleAssignment.RoleDefinitionBindings.Remove(spRoleDef);
                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] Break Role Inheritance");
                }
                // The assignment is updated before the library so that the removed binding is
                // written.
                spRoleAssignment.Update();

                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] Update DocumentLibrary");
                }
                spDocLib.Update();
                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] End");
                }
                return true;
            }
            catch (Exception ex)
            {
                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] Error: " + ex.Message);
                }
                if (DebugMode)
                {
                    DebugMsg("[RemoveDocumentLibrarySecurity] StackTrace: " + ex.StackTrace);
                }
            }
            return false;
        }
        /// <summary>
        /// AddDocumentLibrarySecurity adds the access for the specified user and permission to the document library
        /// Expected input is an URL to a dicument library containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a document library with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The Permission to be added: Read, Contribute, Design or Full Control</param>
        public static bool AddDocumentLibrarySecurity(string inCompleteURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return AddDocumentLibrarySecurity(spServer, inCompleteURL, inNTAccountOrCrmGUID, inPermission);
        }
        /// <summary>
        /// AddDocumentLibrarySecurity adds the access for the specified user and permission to the document library
        /// Expected input is the server address string and an URL to a document library (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the document library from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        /// <param name="inPermission">The Permission to be added: Read, Contribute, Design or Full Control</param>
        public static bool AddDocumentLibrarySecurity(string inSPServer, string inDocLibURL, string inNTAccountOrCrmGUID, string inPermission)
        {
            // Adds one role assignment for the user on the library, choosing the role from four
            // permission keywords. The library is opened from the web at inSPServer, so
            // inDocLibURL must be a list name there, not a folder path.
            try
            {
                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] Start");
                    DebugMsg("[AddDocumentLibrarySecurity] Destination: " + inDocLibURL);
                }
                using SPSite spSite = new SPSite(inSPServer);
                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] Open Web");
                }
                using SPWeb spWeb = spSite.OpenWeb();
                spWeb.AllowUnsafeUpdates = true;
                SPDocumentLibrary spDocLib = (SPDocumentLibrary)spWeb.Lists[inDocLibURL];

                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] Add User Access");
                }
                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] Break Role Inheritance");
                }
                // Copies the parent's assignments before the library becomes unique, so granting
                // one user takes no access away from anyone else.
                spDocLib.BreakRoleInheritance(true);

                // Same mapping as in AddFolderSecurity, but against spWeb. Text that matches no
                // case leaves this blank definition as the one bound.
                SPRoleDefinition spRoleDef = new SPRoleDefinition();
                switch (inPermission)
                {
                    case "Full Control":
                        spRoleDef = spWeb.RoleDefinitions.GetByType(SPRoleType.Administrator);
                        break;
                    case "Read":
                        spRoleDef = spWeb.RoleDefinitions.GetByType(SPRoleType.Reader);
                        break;
                    case "Contribute":
                        spRoleDef = spWeb.RoleDefinitions.GetByType(SPRoleType.Contributor);
                        break;
                    case "Design":
                        spRoleDef = spWeb.RoleDefinitions.GetByType(SPRoleType.WebDesigner);
                        break;
                    default:
                        break;
                }
                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] Role: " + spRoleDef.Name);
                }
                // SiteUsers only finds users already in the site collection. The identity is used
                // verbatim, as everywhere in this class.
                SPUser spUser = spWeb.SiteUsers[GetNTAccountFromIdentifies(inNTAccountOrCrmGUID)];
                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] User: " + spUser.Name);
                }
                SPRoleAssignment spRoleAssignment = new SPRoleAssignment(spUser);
                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] RoleAssignment");
                }
                spRoleAssignment.RoleDefinitionBindings.Add(spRoleDef);
                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] Break Role Inheritance");
                }
                // Attaching the assignment is what grants access, and the Update after it commits
                // the library.
                spDocLib.RoleAssignments.Add(spRoleAssignment);

                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] Update DocumentLibrary");
                }
                spDocLib.Update();
                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] End");
                }
                return true;
            }
            catch (Exception ex)
            {
                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] Error: " + ex.Message);
                }
                if (DebugMode)
                {
                    DebugMsg("[AddDocumentLibrarySecurity] StackTrace: " + ex.StackTrace);
                }
            }
            return false;
        }
        #endregion

        #region Exposing new Methods --> Working with W7
        /// <summary>
        /// Initiate is a Workflow function and removes first then adds security with only FullControlAccess
        /// Expected input is an URL to a folder containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static string Initiate(string inCompleteURL, string inADPrincipalOrCrmGUID)
        {
            // Both Initiate overloads return the text True or False, as produced by bool.ToString,
            // rather than a bool.
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return Initiate(spServer, inCompleteURL, inADPrincipalOrCrmGUID);
        }
        /// <summary>
        /// Initiate is a Workflow function and removes first then adds security with only FullControlAccess
        /// Expected input is the server address string and an URL to a document library (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the document library from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static string Initiate(string inSPServer, string inDocLibURL, string inADPrincipalOrCrmGUID)
        {
            // Resets the target to a single Full Control grant: every listed user and group is
            // removed first with no one spared, then the identity is granted Full Control.
            if (DebugMode)
            {
                DebugMsg("[Initiate] Start");
            }
            if (DebugMode)
            {
                DebugMsg("[Initiate] RemoveAllAccess");
            }
            if (DebugMode)
            {
                DebugMsg("[Initiate] Server: " + inSPServer);
            }
            if (DebugMode)
            {
                DebugMsg("[Initiate] DocLib: " + inDocLibURL);
            }
            // With no excluded identity, the target identity also loses its assignments here, and
            // the grant below then restores its access.
            bool retVal = RemoveAllAccess(inSPServer, inDocLibURL);
            if (DebugMode)
            {
                DebugMsg("[Initiate] GrantFullControl");
            }
            if (DebugMode)
            {
                DebugMsg("[Initiate] Server: " + inSPServer);
            }
            if (DebugMode)
            {
                DebugMsg("[Initiate] DocLib: " + inDocLibURL);
            }
            // The compound AND still runs the grant when the removal failed, so access is added
            // either way. The result is True only when both steps succeeded.
            retVal &= GrantFullControl(inSPServer, inDocLibURL, inADPrincipalOrCrmGUID);
            if (DebugMode)
            {
                DebugMsg("[Initiate] End");
            }
            return retVal.ToString();
        }

        /// <summary>
        /// InitiateDocumentLibrary is a Workflow function and removes first then adds security with only FullControlAccess to a document Library
        /// Expected input is an URL to a folder containing the complete path.
        /// </summary>
        /// <param name="inCompleteURL">An URL to a folder with server</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static string InitiateDocumentLibrary(string inCompleteURL, string inADPrincipalOrCrmGUID)
        {
            // Split wrapper for the library variant. The library part of the split is what the
            // worker uses as the list name.
            string spServer = SplitServerFromFolderURL(ref inCompleteURL);

            return InitiateDocumentLibrary(spServer, inCompleteURL, inADPrincipalOrCrmGUID);
        }
        /// <summary>
        /// InitiateDocumentLibrary is a Workflow function and removes first then adds security with only FullControlAccess to a document Library
        /// Expected input is the server address string and an URL to a document library (from the root) e,g, use in mulsti sites where change the access of a folder in one site, 
        /// without loading the specified server.
        /// </summary>
        /// <param name="inDirecotryURL">The path to the document library from the root without the server, e.g. /sites/documents/library</param>
        /// <param name="inNTAccountOrCrmGUID">The CRM user Identity. This may also be a Account, but should really be a GUID</param>
        public static string InitiateDocumentLibrary(string inSPServer, string inDocLibURL, string inADPrincipalOrCrmGUID)
        {
            if (DebugMode)
            {
                DebugMsg("[InitiateDocumentLibrary] Start");
            }
            if (DebugMode)
            {
                DebugMsg("[InitiateDocumentLibrary] RemoveAllAccess");
            }
            // Unlike Initiate, the identity itself is passed as the one to spare, so its copied
            // assignment survives the removal.
            bool retVal = RemoveAllAccessForDocumentLibrary(inSPServer, inDocLibURL, inADPrincipalOrCrmGUID);
            if (DebugMode)
            {
                DebugMsg("[InitiateDocumentLibrary] GrantFullControl");
            }
            // Full Control is added on the library only, with no folder attempt. The combined
            // result follows the same both-must-succeed rule as Initiate.
            retVal &= GrantFullControlForDocumentLibrary(inSPServer, inDocLibURL, inADPrincipalOrCrmGUID);
            if (DebugMode)
            {
                DebugMsg("[InitiateDocumentLibrary] End");
            }
            return retVal.ToString();
        }
        #endregion

        #region Common Methods
        /// <summary>
        /// This method reads the top level folder from the specified URL.
        /// it will return null if the folder is not found, otherwise an object representing the folder object.
        /// </summary>
        /// <param name="strURL">The URL to the folder</param>
        /// <returns>Folder or Null if folder is not found</returns>
        private static SPFolder TopLevelFolder(string inSideURL, string inDirecotryURL)
        {
            // Resolves a folder by walking the slash-separated path from the web's top-level
            // folders. The returned folder keeps the SPSite and SPWeb opened here alive, so
            // callers must dispose them through its ParentWeb.
            SPSite spSite = null;
            try
            {
                if (DebugMode)
                {
                    DebugMsg("[TopLevelFolder] Start");
                }
                spSite = new SPSite(inSideURL);
                if (DebugMode)
                {
                    DebugMsg("[TopLevelFolder] Open Web");
                }
                // OpenWeb without arguments opens the web that the site URL points to. This is why
                // the split returns the web URL rather than only the host.
                SPWeb spWeb = spSite.OpenWeb();

                // For Docs/Folder1 the parts are Docs and Folder1. Docs is looked up among the
                // web's top-level folders, and Folder1 among the subfolders of Docs.
                string[] subFolderArray = inDirecotryURL.Split('/');
                int subFolderArrayLenght = subFolderArray.Length;
                if (DebugMode)
                {
                    DebugMsg("[TopLevelFolder] TopLevelFolder Idx: " + subFolderArrayLenght.ToString());
                }
                SPFolder spFolder = spWeb.Folders[subFolderArray[0]];
                SPFolder item = spFolder;

                if (DebugMode)
                {
                    DebugMsg("[TopLevelFolder] TopLevelFolder Root: " + spFolder.Name);
                }

                // Empty parts, such as those from a double or trailing slash, are skipped and
                // leave item unchanged. The log line still runs for them and repeats the current
                // folder's name.
                for (int i = 1; i < subFolderArray.Length; i++)
                {
                    if (subFolderArray[i].Length > 0)
                    {
                        // Each step looks up a subfolder by name. A lookup that throws ends the
                        // walk in the catch, which returns null. Of the callers, only
                        // RemoveAllAccessForFolder checks Exists on the folder it gets back.
                        item = item.SubFolders[subFolderArray[i]];
                    }
                    if (DebugMode)
                    {
                        DebugMsg("[TopLevelFolder] TopLevelFolder SubFolder: " + item.Name);
                    }
                }
                if (DebugMode)
                {
                    DebugMsg("[TopLevelFolder] Type: " + item.GetType());
                }
                if (DebugMode)
                {
                    DebugMsg("[TopLevelFolder] Type of Item: " + item.Audit.AuditFlags.ToString());
                }

                if (DebugMode)
                {
                    DebugMsg("[TopLevelFolder] End");
                }
                return item;
            }
            catch (Exception e)
            {
                // the caller disposes the site and web of the folder it gets; without a folder they go here (the site closes its webs)
                spSite?.Dispose();
                if (DebugMode)
                {
                    DebugMsg("[TopLevelFolder] Error: " + e.Message);
                }
                if (DebugMode)
                {
                    DebugMsg("[TopLevelFolder] StackTrace " + e.StackTrace);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the identity unchanged, so every user lookup in this class uses the caller's
        /// text verbatim as a login name. A GUID passed here is not translated into an account.
        /// </summary>
        public static string GetNTAccountFromIdentifies(string inNTAccountOrCrmGUID)
        {
            return inNTAccountOrCrmGUID;
        }

        /// <summary>
        /// Splits a full http or https URL into the URL of the web that holds the document library
        /// and the path from that library down; the path is written back through the ref parameter.
        /// It cuts the URL back one part at a time from the end and checks each shorter URL for a
        /// document library named after the part just cut.
        /// </summary>
        private static string SplitServerFromFolderURL(ref string inCompleteURL)
        {
            try
            {
                if (DebugMode)
                {
                    DebugMsg("[SplitServerFromFolderURL] Start");
                }
                // StartsWith is case-sensitive, so only a lower-case http or https prefix is
                // split.
                if (inCompleteURL.StartsWith("http"))
                {
                    string tmpURL = inCompleteURL;
                    if (DebugMode)
                    {
                        DebugMsg("[SplitServerFromFolderURL] before remove");
                    }
                    // Removing the scheme makes the split below start with the host, for example
                    // srv, sites, a, Docs, Folder1.
                    var tmpParts = inCompleteURL.Replace("https://", "").Replace("http://", "");
                    if (DebugMode)
                    {
                        DebugMsg("[SplitServerFromFolderURL] parts " + tmpParts);
                    }
                    string[] parts = tmpParts.Split('/');
                    if (DebugMode)
                    {
                        DebugMsg("[SplitServerFromFolderURL] part " + parts.Length.ToString());
                    }

                    // Stays 0 when no check finds a library.
                    int docLibIdx = 0;
                    for (int i = parts.Length - 1; i > -1; i--)
                    {
                        tmpURL = tmpURL.Remove(tmpURL.LastIndexOf(parts[i]) - 1);
                        if (DebugMode)
                        {
                            DebugMsg("[SplitServerFromFolderURL] tmpURL " + tmpURL);
                        }
                        try
                        {
                            using var sp = new SPSite(tmpURL);
                            if (DebugMode)
                            {
                                DebugMsg("[SplitServerFromFolderURL] spSite");
                            }
                            using var spWeb = sp.OpenWeb();
                            if (DebugMode)
                            {
                                DebugMsg("[SplitServerFromFolderURL] doclib " + parts[i]);
                            }
                            // Succeeds only for a list with that name that is a document library.
                            // Any failure, including a URL that cannot be opened, is caught below,
                            // and the loop goes on to the next shorter URL.
                            var docLib = (SPDocumentLibrary)spWeb.Lists[parts[i]];
                            if (DebugMode)
                            {
                                DebugMsg("[SplitServerFromFolderURL] docLib");
                            }
                            // Searching from the end means the deepest matching library in the
                            // path is the one taken.
                            docLibIdx = i;
                            break;
                        }
                        catch (Exception e)
                        {
                            if (DebugMode)
                            {
                                DebugMsg("[SplitServerFromFolderURL] err");
                            }
                        }
                    }

                    string newComplette = "";
                    // Rebuilds the path from the library part to the end. For docLibIdx 3 it joins
                    // Docs and Folder1 into Docs/Folder1.
                    for (int i = parts.Length - 1; i > docLibIdx - 1; i--)
                    {
                        newComplette = parts[i] + (newComplette == "" ? "" : "/") + newComplette;
                    }

                    var SPServer = inCompleteURL.Replace("/" + newComplette, "");
                    if (DebugMode)
                    {
                        DebugMsg("[SplitServerFromFolderURL] srv " + SPServer);
                    }
                    inCompleteURL = newComplette;
                    if (DebugMode)
                    {
                        DebugMsg("[SplitServerFromFolderURL] lib " + inCompleteURL);
                    }
                    return SPServer;
                }
                else
                {
                    if (DebugMode)
                    {
                        DebugMsg("[SplitServerFromFolderURL] End");
                    }
                    // Without an http prefix, the returned server is this message text and the ref
                    // path is left as it was passed. Callers then fail to open it and report
                    // false.
                    return "Not a valid URL " + inCompleteURL;
                }
            }
            catch (Exception ex)
            {
                if (DebugMode)
                {
                    DebugMsg("[SplitServerFromFolderURL] Error: " + ex.Message);
                }
                if (DebugMode)
                {
                    DebugMsg("[SplitServerFromFolderURL] StackTrace: " + ex.StackTrace);
                }
            }
            // Reached only after an exception. The null server makes the callers' SPSite or folder
            // lookup fail, so they report false.
            return null;
        }
        #endregion
        
        #region All those untested Methods
        // InheritatePermissions lets any folder inherit
        // It needs a list of SPFolders which it will then redo it's hierarchy.
        // Only use InheritatePermissions if you know the folder is secured
        private static void InheritatePermissions(SPFolderCollection spFolders)
        {
            // going trough all the folders
            foreach (SPFolder spFolder in spFolders)
            {
                try
                {
                    if (DebugMode)
                    {
                        DebugMsg("[InheritatePermissions] FolderName: " + spFolder.Item.Name);
                    }
                    // Let the folder inherit
                    spFolder.Item.ResetRoleInheritance();

                    // and commit
                    spFolder.Update();

                    // look for subfolders -> recursion spiral
                    if (spFolder.SubFolders.Count > 0)
                    {
                        InheritatePermissions(spFolder.SubFolders);
                    }
                }
                catch (Exception ex)
                {
                    if (DebugMode)
                    {
                        DebugMsg("[InheritatePermissions] Error: " + ex.Message);
                    }
                    if (DebugMode)
                    {
                        DebugMsg("[InheritatePermissions] StackTrace: " + ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether a file exists at path within the web at inSPServer, as the text true or
        /// false. Any failure returns error text with the message and stack trace instead, so
        /// callers must compare the result with true rather than treat any other text as false.
        /// </summary>
        public static string FileExists(string inSPServer, string path)
        {
            try
            {
                if (DebugMode)
                {
                    DebugMsg("[FileExists] Start");
                }
                using SPSite spSite = new SPSite(inSPServer);
                if (DebugMode)
                {
                    DebugMsg("[FileExists] Open Web");
                }
                using SPWeb spWeb = spSite.OpenWeb();
                if (DebugMode)
                {
                    DebugMsg("[FileExists] Check if Exists");
                }
                if (spWeb.GetFile(path).Exists)
                {
                    return "true";
                }
                return "false";
            }
            catch (Exception ex)
            {
                if (DebugMode)
                {
                    DebugMsg("[FileExists] Error: " + ex.Message);
                }
                if (DebugMode)
                {
                    DebugMsg("[FileExists] StackTrace: " + ex.StackTrace);
                }
                return "Error: Message: " + ex.Message + "Stacktrace: " + ex.StackTrace;
            }
        }

        /// <summary>
        /// Create the Site.
        /// </summary>
        /// <param name="inSPServer">Server Path</param>
        /// <param name="siteURL">Site Directory</param>
        /// <param name="siteTitle">Site Title</param>
        /// <param name="siteDescription">Site Description</param>
        /// <param name="lcid">LCID usually 1033</param>
        /// <param name="useUniquePerm">Permissions set to unqiue boolean</param>
        /// <param name="convertIfThere">convert an existing folder to the site if there</param>
        /// <param name="spTemplate">Web Template</param>
        /// <param name="docLibName">Document library that receives the mail merge fields</param>
        /// <returns></returns>
        public static string CreateSite(string inSPServer, string siteURL, string siteTitle, string siteDescription, int lcid, bool useUniquePerm, bool convertIfThere, string spTemplate, string docLibName)
        {
            // Creates a sub-site under the web at inSPServer with the given template and language
            // id. It then adds two text fields, WordMailMerge and WordMailMergeGUID, to the list
            // named docLibName in the new site. Returns true, or error text when opening the
            // parent web or creating the site fails.
            try
            {
                if (DebugMode)
                {
                    DebugMsg("[CreateSite] Start");
                }
                using SPSite spSite = new SPSite(inSPServer);
                if (DebugMode)
                {
                    DebugMsg("[CreateSite] Open Web");
                }
                using SPWeb spWeb = spSite.OpenWeb();
                if (DebugMode)
                {
                    DebugMsg("[CreateSite] AllowUnsafeUpdates");
                }
                spWeb.AllowUnsafeUpdates = true;
                if (DebugMode)
                {
                    DebugMsg("[CreateSite] Update");
                }
                spWeb.Update();
                if (DebugMode)
                {
                    DebugMsg("[CreateSite] WebCollection");
                }
                // Add on the parent's Webs collection creates the site. The lcid is cast to uint,
                // so in the default unchecked context a negative value wraps, for example -1
                // becomes 4294967295.
                SPWebCollection wc = spWeb.Webs;
                if (DebugMode)
                {
                    DebugMsg("[CreateSite] Add site");
                }
                using SPWeb newWeb = wc.Add(siteURL, siteTitle, siteDescription, (uint)lcid, spTemplate, useUniquePerm, convertIfThere);

                // Field creation has its own empty catch, which swallows failures such as a
                // missing docLibName list. The method therefore still returns true once the site
                // exists.
                try
                {
                    if (DebugMode)
                    {
                        DebugMsg("[CreateSite] Add WordMailMerge Field");
                    }
                    // Each line looks up the list by name again. False as the third argument makes
                    // the field optional.
                    newWeb.Lists[docLibName].Fields.Add("WordMailMerge", SPFieldType.Text, false);

                    if (DebugMode)
                    {
                        DebugMsg("[CreateSite] Add WordMailMergeGUID Field");
                    }
                    newWeb.Lists[docLibName].Fields.Add("WordMailMergeGUID", SPFieldType.Text, false);
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                if (DebugMode)
                {
                    DebugMsg("[CreateSite] Error: " + ex.Message);
                }
                if (DebugMode)
                {
                    DebugMsg("[CreateSite] StackTrace: " + ex.StackTrace);
                }
                return "Error: Message: " + ex.Message + "Stacktrace: " + ex.StackTrace;
            }
            // Reached after the using declarations in the try have disposed the new web, the
            // parent web and the site.
            return "true";
        }
        #endregion
    }
}
