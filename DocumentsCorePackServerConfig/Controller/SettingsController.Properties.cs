/*
 * Moves document templates between the CRM organization and disk, searches XML nodes, and exposes
 * the controller's tracked settings as properties. Before ImportTemplates starts
 * TemplateImporter.exe and waits for it, the current connection parameters are written to
 * InitParameters.dat in the installation's Configuration folder; the importer's exit code and its
 * error report file then decide which dialog or event follows. ExportTemplates queries active
 * template records and their document notes through the shared connection's CrmCommunicator and
 * writes each attachment into a group subfolder of the chosen folder. Each property wraps a
 * backing field with Value and InitialValue; string and XmlDocument setters also record the first
 * non-null value as InitialValue, and bool getters report false until a value is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Windows.Forms;
using System.Xml;
using DocumentsCorePackServerConfig.Classes;
using DocumentsCorePackServerConfig.Classes.Enums;
using DocumentsCorePackServerConfig.Forms;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using Debugging = ALVORIA.CrmDataProvider.ManagedConnection;

// ReSharper disable ConditionIsAlwaysTrueOrFalse
// ReSharper disable HeuristicUnreachableCode
namespace DocumentsCorePackServerConfig.Controller
{
    public partial class SettingsController
    {
        /// <summary>
        /// Writes the parameters to Configuration\InitParameters.dat under the installation
        /// directory with BinaryFormatter. It returns false only for a SerializationException.
        /// Errors from opening the file are raised before the try block and reach the caller.
        /// </summary>
        private static bool SerializeInitParameters(InitParameters ip)
        {
            if (DebugFlags.DebugEnabled())
                Debugging.Instance.DebugMsg("SettingsController.SerializeInitParameters");
            // FileMode.Create replaces any existing file, so a failed Serialize can leave a
            // truncated or empty file behind.
            var ff = new FileStream(Path.Combine(AppContext.Instance.InstallationDirectory, "Configuration", "InitParameters.dat"), FileMode.Create);
            var bf = new BinaryFormatter();
            try
            {
                bf.Serialize(ff, ip);
            }
            catch (SerializationException e)
            {
                if (DebugFlags.DebugEnabled())
                    Debugging.Instance.DebugMsg("Error: " + e.Message + Environment.NewLine + e.StackTrace);
                return false;
            }
            finally
            {
                // Closing in finally releases the file on both the success and the failure path,
                // so a later DeserializeInitParameters call can open it.
                ff.Close();
            }
            return true;
        }


        /// <summary>
        /// Reads back the file that SerializeInitParameters writes. It returns null only when the
        /// stream cannot be deserialized. A missing file makes FileMode.Open throw before the try
        /// block, and a cast to InitParameters that fails is also not caught here.
        /// </summary>
        private static InitParameters DeserializeInitParameters()
        {
            InitParameters ip = null;
            var fs = new FileStream(Path.Combine(AppContext.Instance.InstallationDirectory, "Configuration", "InitParameters.dat"), FileMode.Open);
            try
            {
                var formatter = new BinaryFormatter();
                ip = (InitParameters)formatter.Deserialize(fs);
                return ip;
            }
            catch (SerializationException e)
            {
                if (DebugFlags.DebugEnabled())
                    Debugging.Instance.DebugMsg("Error: " + e.Message + Environment.NewLine + e.StackTrace);
                return null;
            }
            finally
            {
                fs.Close();
            }
        }

        /// <summary>
        /// Answers whether at least one alvoria_belmetix_dcptemplates record exists. Any exception,
        /// including a failed connection or an unknown entity, also yields false, so callers cannot
        /// tell "no templates" apart from "query failed".
        /// </summary>
        internal bool TemplatesAlreadyInstalled()
        {
            if (DebugFlags.DebugEnabled())
                Debugging.Instance.DebugMsg("SettingsController.TemplatesAlreadyInstalled");

            try
            {
                // No ColumnSet or filter is set; only the count of returned records is used.
                var request = new RetrieveMultipleRequest();
                request.Query = new QueryExpression("alvoria_belmetix_dcptemplates");
                var response = (RetrieveMultipleResponse)AppContext.Instance.ManagedConnection.CrmCommunicator.Execute(request);
                if (response.EntityCollection.Entities.Count == 0)
                    return false;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the external importer synchronously with the given command line and reacts to its
        /// exit code. Exit code 0 shows a success dialog. Exit code -1 or 255 reads the error
        /// report or shows a generic failure. Any other code shows nothing.
        /// </summary>
        internal void ImportTemplates(string arguments)
        {
            if (DebugFlags.DebugEnabled())
                Debugging.Instance.DebugMsg("SettingsController.ImportTemplates " + arguments);
            // find our template importer
            string importer = Path.Combine(AppContext.Instance.InstallationDirectory, "Configuration", "TemplateImporter.exe");
            // The connection parameters are stored before the process starts, and the boolean
            // result of SerializeInitParameters is not checked.
            if (DebugFlags.DebugEnabled())
                Debugging.Instance.DebugMsg("SettingsController.ImportTemplates path to exe: " + importer);
            // serialize current connection settings
            SerializeInitParameters(AppContext.Instance.ManagedConnection.InitParameters);
            // start it
            var p = new Process();
            p.StartInfo.FileName = importer;
            p.StartInfo.Arguments = arguments;
            // With UseShellExecute set to true, the process is started through the shell and its
            // output is not redirected.
            p.StartInfo.UseShellExecute = true;
            p.Start();
            // WaitForExit blocks the calling thread, which may be the UI thread, until the
            // importer ends; ExitCode can only be read after that.
            p.WaitForExit();
            if (DebugFlags.DebugEnabled())
                Debugging.Instance.DebugMsg("SettingsController.ImportTemplates process finished");
            // after exit, check
            if (p.ExitCode == 0)
            {
                MessageDialogs.Show(new MessageDialogs.MessageDialogRequest("Import was successfull", SOLUTIONNAME, MessageBoxButtons.OK, MessageBoxIcon.Information));
            }
            // The importer ends with -1 on failure, which Mono hands on as 255.
            else if (p.ExitCode == -1 || p.ExitCode == 255)
            {
                if (DebugFlags.DebugEnabled())
                    Debugging.Instance.DebugMsg("SettingsController.ImportTemplates read error report");
                // read error
                string error = Path.Combine(AppContext.Instance.InstallationDirectory, "Configuration", "TemplateImporterErrorReport.txt");
                // When the report file is missing, only the generic failure dialog is shown.
                if (File.Exists(error))
                {
                    // some files could not be imported
                    var sr = new StreamReader(File.OpenRead(error));
                    var errorFiles = new Dictionary<string, string>();
                    // Each report line has the form "file||message". For example,
                    // "Invoice.docx||Access denied" adds the key "Invoice.docx" with the value
                    // "Access denied".
                    while (sr.Peek() != -1)
                    {
                        string line = sr.ReadLine();
                        string file = line.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries)[0];
                        string message = line.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries)[1];
                        errorFiles.Add(file, message);
                    }
                    // The reader is closed before the delete below, because an open handle would
                    // block File.Delete.
                    sr.Close();
                    // delete
                    File.Delete(error);
                    // show list
                    if (TemplateImportFailed != null)
                        TemplateImportFailed(this, new FailedTemplatesEventArgs(errorFiles));
                }
                else
                    MessageDialogs.Show(new MessageDialogs.MessageDialogRequest("Import Failed. Please check log file", SOLUTIONNAME, MessageBoxButtons.OK, MessageBoxIcon.Error));
            }
        }

        /// <summary>
        /// Writes the attachment of every active template to path\group\filename, creating group
        /// folders as needed. Any exception stops the whole remaining export, and it is only logged
        /// when debugging is enabled, so the caller gets no result or error.
        /// </summary>
        internal void ExportTemplates(string path)
        {
            // only non-deactived templates should get exported
            try
            {
                var q = new QueryExpression("alvoria_belmetix_dcptemplates");
                // All columns are requested so that alvoria_entitytype and alvoria_group can be
                // read from each record below.
                q.ColumnSet = new ColumnSet(true);
                q.Criteria = new FilterExpression(LogicalOperator.And);
                // The statecode 0 condition applies the non-deactivated rule stated above.
                q.Criteria.AddCondition("statecode", ConditionOperator.Equal, 0);
                var request = new RetrieveMultipleRequest();
                request.Query = q;
                var response = (RetrieveMultipleResponse)AppContext.Instance.ManagedConnection.CrmCommunicator.Execute(request);
                foreach (var template in response.EntityCollection.Entities)
                {
                    // get the attachment 
                    var q_attachment = new QueryExpression("annotation");
                    // Only the note id, the base64 body and the file name are fetched; isdocument
                    // limits the query to notes that carry a file, and objectid ties them to this
                    // template record.
                    q_attachment.ColumnSet = new ColumnSet("annotationid", "documentbody", "filename");
                    q_attachment.Criteria = new FilterExpression(LogicalOperator.And);
                    q_attachment.Criteria.AddCondition("isdocument", ConditionOperator.Equal, true);
                    q_attachment.Criteria.AddCondition("objectid", ConditionOperator.Equal, template.Id);
                    var request_attachment = new RetrieveMultipleRequest();
                    request_attachment.Query = q_attachment;
                    var response_attachment = (RetrieveMultipleResponse)AppContext.Instance.ManagedConnection.CrmCommunicator.Execute(request_attachment);
                    // Only the first matching attachment is exported for each template; any
                    // further document notes on the same record are ignored, and a template
                    // without one is skipped.
                    if (response_attachment.EntityCollection.Entities.Count == 0)
                        continue;
                    var entity = response_attachment.EntityCollection.Entities[0];
                    // Templates that lack either the entity type or the group attribute are
                    // skipped before any file is written.
                    if (!template.Contains("alvoria_entitytype"))
                    {
                        if (DebugFlags.DebugEnabled())
                            Debugging.Instance.DebugMsg("alvoria_entitytype not filled. continue");
                        continue;
                    }
                    string entitytype_internalname = template["alvoria_entitytype"].ToString();
                    if (!template.Contains("alvoria_group"))
                    {
                        if (DebugFlags.DebugEnabled())
                            Debugging.Instance.DebugMsg("alvoria_group not filled. continue");
                        continue;
                    }
                    string group = template["alvoria_group"].ToString();
                    int groupId = -1;
                    // TryParse sets groupId to 0 when the group value is not numeric, which
                    // replaces the -1 above. If no name is found for the id, the raw group value
                    // becomes the folder name. For example, "7" with no known name gives the
                    // folder "7".
                    Int32.TryParse(group, out groupId);
                    string group_name = AppContext.Instance.TemplateGroupManager.GetNameById(groupId);
                    if (string.IsNullOrEmpty(group_name))
                        group_name = group;
                    // check for invalid characters
                    string correctedGroupName = group_name;
                    // Each invalid file name character in the group name and in the attachment
                    // name becomes an underscore, so a group named "A/B" becomes the folder "A_B".
                    foreach (char c in Path.GetInvalidFileNameChars())
                        correctedGroupName = correctedGroupName.Replace(c, '_');
                    string correctedTemplateName = entity["filename"].ToString();
                    foreach (char c in Path.GetInvalidFileNameChars())
                        correctedTemplateName = correctedTemplateName.Replace(c, '_');
                    // e.g. path\Invoice\Template.docx
                    string save = Path.Combine(path, correctedGroupName, correctedTemplateName);
                    // The root gets exactly one trailing separator so that the prefix test below
                    // matches only real subpaths. With "C:\Export", the root is "C:\Export\", so
                    // "C:\Export2\x.docx" does not match. A group named ".." survives the
                    // character replacement, and it gives "C:\a.docx", which is skipped.
                    string exportRoot = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (!Path.GetFullPath(save).StartsWith(exportRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        if (DebugFlags.DebugEnabled())
                            Debugging.Instance.DebugMsg("export path outside of target folder. continue");
                        continue;
                    }

                    // create directory?
                    if (!Directory.Exists(new FileInfo(save).Directory.FullName))
                        Directory.CreateDirectory(new FileInfo(save).Directory.FullName);

                    // delete previous file
                    try
                    {
                        // The old file is removed first so that the content below is written to a
                        // new file. When the delete fails, for example on a locked file, the open
                        // that follows may throw, and that ends the whole export through the outer
                        // catch.
                        File.Delete(save);
                    }
                    catch
                    {
                        // do nothing, if file is locked we will get a error
                    }
                    var fileStream = new FileStream(save, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                    // The documentbody of a note holds the file as base64 text, and it is decoded
                    // to the raw bytes before writing.
                    var fileContent = Convert.FromBase64String(entity["documentbody"].ToString());
                    fileStream.Write(fileContent, 0, fileContent.Length);
                    fileStream.Close();
                }
            }
            catch (Exception ex)
            {
                if (DebugFlags.DebugEnabled())
                    Debugging.Instance.DebugMsg(ex.Message);
            }
        }

        /// <summary>
        ///   Verifies SharePoint attributes, which have been manually written by the user
        ///   and tries to adjust them, if they do not exist
        /// </summary>
        /// <param name="site">SharePoint Site in which the list resides</param>
        /// <param name="listId">GUID of the list in which the documents should be placed</param>
        /// <param name="listInternalName">Internal name of the list in which the documents should be placed</param>
        private void VerifySharePointAttributes(string site, string listId, string listInternalName)
        {
            // Uses the controller's Instance server name and HTTPS flag together with the given
            // site and list. The check runs only when IsDocumentLibraryDefault is true, and the
            // user is asked only when Verify fails.
            var verifier = new SharePointListConnection(Instance.SPSServerName, Instance.SpsHttps, site, listId, listInternalName, AppContext.Instance.InstallationDirectory);
            if (verifier.IsDocumentLibraryDefault())
            {
                if (!verifier.Verify())
                {
                    verifier.AskUser();
                }
            }
        }

        /// <summary>
        /// Searches by element name. The direct nodes of one level are checked first, in document
        /// order, and only then is each child subtree searched in turn. The first match wins; with
        /// no match, null is returned. The name comparison is exact and ordinal.
        /// </summary>
        private XmlNode FindNode(string nodeName, XmlNodeList nodes)
        {
            XmlNode node = null;
            foreach (XmlNode n in nodes)
            {
                if (n.Name == nodeName)
                {
                    node = n;
                    break;
                }
            }

            if (node == null)
            {
                foreach (XmlNode n in nodes)
                {
                    node = FindNode(nodeName, n.ChildNodes);
                    if (node != null)
                        break;
                }
            }
            return node;
        }

        /// <summary>
        /// Finds the first node whose attribute matches the given value. When inCaseSensitive is
        /// true, the values must be exactly equal, and two null values also count as a match. When
        /// it is false, both values must be non-null and equal after ToLower.
        /// </summary>
        private XmlNode FindNodeByAttribute(string attributeName, string attributeValue, XmlNodeList nodes, bool inCaseSensitive)
        {
            XmlNode node = null;
            foreach (XmlNode n in nodes)
            {
                string attValue = GetAttribute(attributeName, n);
                if (inCaseSensitive)
                {
                    if (attValue == attributeValue)
                    {
                        node = n;
                        break;
                    }
                }
                else
                {
                    if (attValue != null && attributeValue != null && attValue.ToLower() == attributeValue.ToLower())
                    {
                        node = n;
                        break;
                    }
                }
            }

            if (node == null)
            {
                foreach (XmlNode n in nodes)
                {
                    // The recursive call always passes false, so nodes below the first level are
                    // always compared case-insensitively, whatever flag the caller gave.
                    node = FindNodeByAttribute(attributeName, attributeValue, n.ChildNodes, false);
                    if (node != null)
                        break;
                }
            }
            return node;
        }

        private string GetAttribute(string attrName, XmlNode node)
        {
            // Nodes such as text nodes have a null Attributes collection. For them, and for
            // elements without the named attribute, the result is null.
            if (node.Attributes == null)
                return null;
            XmlNode attValue = node.Attributes.GetNamedItem(attrName);
            if (attValue != null)
                return attValue.Value;
            return null;
        }

        #region crm

        /// <summary>
        /// Bool settings follow one pattern: the setter stores the value in the tracked field, and
        /// the getter maps an unset nullable value to false. Unlike the string setters, the bool
        /// setters never touch InitialValue.
        /// </summary>
        public bool OverwriteCrmMailMerge
        {
            set { overwriteCrmMailMerge.Value = value; }
            get
            {
                if (overwriteCrmMailMerge.Value.HasValue)
                    return overwriteCrmMailMerge.Value.Value;
                return false;
            }
        }

        public bool CreateAllFolders
        {
            set { createAllFolders.Value = value; }
            get
            {
                if (createAllFolders.Value.HasValue)
                    return createAllFolders.Value.Value;
                return false;
            }
        }

        /// <summary>
        /// String settings record their first non-null assignment as InitialValue. A null
        /// assignment leaves InitialValue null, so the next non-null value is recorded instead. For
        /// example, setting null and then "de" makes "de" the initial value, and a later "en"
        /// changes only Value.
        /// </summary>
        public string Language
        {
            set
            {
                language.Value = value;
                if (language.InitialValue == null)
                    language.InitialValue = value;
            }
            get { return language.Value; }
        }

        public string DataSourceType
        {
            set
            {
                dataSourceType.Value = value;
                if (dataSourceType.InitialValue == null)
                    dataSourceType.InitialValue = value;
            }
            get { return dataSourceType.Value; }
        }

        public string SPSServerName
        {
            set
            {
                spsServerName.Value = value;
                if (spsServerName.InitialValue == null)
                    spsServerName.InitialValue = value;
            }
            get { return spsServerName.Value; }
        }

        /// <summary>
        /// The flag and SPSServerName are read through Instance by VerifySharePointAttributes when
        /// it builds its list connection.
        /// </summary>
        public bool SpsHttps
        {
            set { spsHttps.Value = value; }
            get
            {
                if (spsHttps.Value.HasValue)
                    return spsHttps.Value.Value;
                return false;
            }
        }

        public string SpsServerCertificate
        {
            set
            {
                spsServerCertificate.Value = value;
                if (spsServerCertificate.InitialValue == null)
                    spsServerCertificate.InitialValue = value;
            }
            get { return spsServerCertificate.Value; }
        }

        public bool UseFxForDocuments
        {
            set { useFxForDocuments.Value = value; }
            get
            {
                if (useFxForDocuments.Value.HasValue)
                    return useFxForDocuments.Value.Value;
                return false;
            }
        }

        public bool SaveTemplatesLocally
        {
            set { saveTemplatesLocally.Value = value; }
            get
            {
                if (saveTemplatesLocally.Value.HasValue)
                    return saveTemplatesLocally.Value.Value;
                return false;
            }
        }

        public string NamesToCut
        {
            set
            {
                namesToCut.Value = value;
                if (namesToCut.InitialValue == null)
                    namesToCut.InitialValue = value;
            }
            get { return namesToCut.Value; }
        }

        public string ReplaceSpecialChars
        {
            set
            {
                replaceSpecialChars.Value = value;
                if (replaceSpecialChars.InitialValue == null)
                    replaceSpecialChars.InitialValue = value;
            }
            get { return replaceSpecialChars.Value; }
        }

        // ###################################################################################################
        // entities
        // ###################################################################################################

        public AdvancedList<string> AdditionalEntities
        {
            // No setter exists; callers change the returned AdvancedList in place rather than
            // replacing it.
            get { return additionalEntities; }
        }

        public AdvancedList<string> EntitiesDontShow
        {
            get { return entitiesDontShow; }
        }

        // ###################################################################################################
        // file explorer
        // ###################################################################################################

        public bool SpsNewFolderForEachRowDefault
        {
            set { spsNewFolderForEachRowDefault.Value = value; }
            get
            {
                if (spsNewFolderForEachRowDefault.Value.HasValue)
                    return spsNewFolderForEachRowDefault.Value.Value;
                return false;
            }
        }

        public string FileExplorerDocumentsDefaultFolder
        {
            set
            {
                fileExplorerDocumentsDefaultFolder.Value = value;
                if (fileExplorerDocumentsDefaultFolder.InitialValue == null)
                    fileExplorerDocumentsDefaultFolder.InitialValue = value;
            }
            get { return fileExplorerDocumentsDefaultFolder.Value; }
        }

        // ###################################################################################################
        // sps
        // ###################################################################################################

        public string SpsDocumentsDefaultFolder
        {
            set
            {
                spsDocumentsDefaultFolder.Value = value;
                if (spsDocumentsDefaultFolder.InitialValue == null)
                    spsDocumentsDefaultFolder.InitialValue = value;
            }
            get { return spsDocumentsDefaultFolder.Value; }
        }

        public string SpsDocumentsDefaultListId
        {
            set
            {
                spsDocumentsDefaultListId.Value = value;
                if (spsDocumentsDefaultListId.InitialValue == null)
                    spsDocumentsDefaultListId.InitialValue = value;
            }
            get { return spsDocumentsDefaultListId.Value; }
        }

        public string SpsDocumentsDefaultListInternalName
        {
            set
            {
                spsDocumentsDefaultListInternalName.Value = value;
                if (spsDocumentsDefaultListInternalName.InitialValue == null)
                    spsDocumentsDefaultListInternalName.InitialValue = value;
            }
            get { return spsDocumentsDefaultListInternalName.Value; }
        }

        /// <summary>
        /// The display list, its id, its internal name and its site are kept as separate tracked
        /// values. The id and internal name are the kind of values that VerifySharePointAttributes
        /// expects.
        /// </summary>
        public string SpsDocumentsDefaultList
        {
            set
            {
                spsDocumentsDefaultList.Value = value;
                if (spsDocumentsDefaultList.InitialValue == null)
                    spsDocumentsDefaultList.InitialValue = value;
            }
            get { return spsDocumentsDefaultList.Value; }
        }

        public string SpsDocumentsDefaultSite
        {
            set
            {
                spsDocumentsDefaultSite.Value = value;
                if (spsDocumentsDefaultSite.InitialValue == null)
                    spsDocumentsDefaultSite.InitialValue = value;
            }
            get { return spsDocumentsDefaultSite.Value; }
        }

        /// <summary>
        /// Unlike the other typed settings, the save method has no InitialValue handling, and its
        /// getter returns Value directly with no default.
        /// </summary>
        public SpsSaveMethod SpsSaveMethod
        {
            set
            {
                spsSaveMethod.Value = value;
            }
            get { return spsSaveMethod.Value; }
        }

        public string SpsSitesRootSite
        {
            set
            {
                spsSitesRootSite.Value = value;
                if (spsSitesRootSite.InitialValue == null)
                    spsSitesRootSite.InitialValue = value;
            }
            get { return spsSitesRootSite.Value; }
        }

        public string SpsSitesRootTemplate
        {
            set
            {
                spsSitesRootTemplate.Value = value;
                if (spsSitesRootTemplate.InitialValue == null)
                    spsSitesRootTemplate.InitialValue = value;
            }
            get { return spsSitesRootTemplate.Value; }
        }

        public string SpsSitesDocumentLibraryName
        {
            set
            {
                spsSitesDocLibName.Value = value;
                if (spsSitesDocLibName.InitialValue == null)
                    spsSitesDocLibName.InitialValue = value;
            }
            get { return spsSitesDocLibName.Value; }
        }

        // ###################################################################################################
        // fx
        // ###################################################################################################

        public bool FxSeparateByBusinessUnit
        {
            set { fxSeparateByBusinessUnit.Value = value; }
            get
            {
                if (fxSeparateByBusinessUnit.Value.HasValue)
                    return fxSeparateByBusinessUnit.Value.Value;
                return false;
            }
        }

        public string SpsCustomAspxFile
        {
            set
            {
                spsCustomAspxFile.Value = value;
                if (spsCustomAspxFile.InitialValue == null)
                    spsCustomAspxFile.InitialValue = value;
            }
            get { return spsCustomAspxFile.Value; }
        }

        public bool UseCustomSpsAspxSite
        {
            set { useCustomSpsAspxSite.Value = value; }
            get
            {
                if (useCustomSpsAspxSite.Value.HasValue)
                    return useCustomSpsAspxSite.Value.Value;
                return false;
            }
        }

        public bool UseSpsForDocuments
        {
            set { useSpsForDocuments.Value = value; }
            get
            {
                if (useSpsForDocuments.Value.HasValue)
                    return useSpsForDocuments.Value.Value;
                return false;
            }
        }

        public bool UseUniquePermissions
        {
            set { useUniquePermissions.Value = value; }
            get
            {
                if (useUniquePermissions.Value.HasValue)
                    return useUniquePermissions.Value.Value;
                return false;
            }
        }

        public bool UseDocumentSummary
        {
            set { useDocumentSummary.Value = value; }
            get
            {
                if (useDocumentSummary.Value.HasValue)
                    return useDocumentSummary.Value.Value;
                return false;
            }
        }

        // ###################################################################################################
        // line item count
        // ###################################################################################################

        public bool UseLineItemCount
        {
            set { useLineItemCount.Value = value; }
            get
            {
                if (useLineItemCount.Value.HasValue)
                    return useLineItemCount.Value.Value;
                return false;
            }
        }

        // ###################################################################################################
        // plugin
        // ###################################################################################################

        public bool UsePlugin
        {
            set { usePlugin.Value = value; }
            get
            {
                if (usePlugin.Value.HasValue)
                    return usePlugin.Value.Value;
                return false;
            }
        }

        public string SpsUser
        {
            set
            {
                spsUser.Value = value;
                if (spsUser.InitialValue == null)
                    spsUser.InitialValue = value;
            }
            get { return spsUser.Value; }
        }

        /// <summary>
        /// The password follows the same first-value tracking as the other strings, so InitialValue
        /// keeps the first non-null password that is assigned.
        /// </summary>
        public string SpsPassword
        {
            set
            {
                spsPassword.Value = value;
                if (spsPassword.InitialValue == null)
                    spsPassword.InitialValue = value;
            }
            get { return spsPassword.Value; }
        }

        public string SpsDomain
        {
            set
            {
                spsDomain.Value = value;
                if (spsDomain.InitialValue == null)
                    spsDomain.InitialValue = value;
            }
            get { return spsDomain.Value; }
        }

        /// <summary>
        /// Default process credentials are returned only when user, domain and password are all
        /// null or empty. If any one of them is set, a NetworkCredential is built, and the others
        /// are passed as they are, even when empty.
        /// </summary>
        public ICredentials SharePointCredentials
        {
            get
            {
                if (string.IsNullOrEmpty(SpsUser) && string.IsNullOrEmpty(SpsDomain) && string.IsNullOrEmpty(SpsPassword))
                    return CredentialCache.DefaultCredentials;
                return new NetworkCredential(SpsUser, SpsPassword, SpsDomain);
            }
        }

        public string PluginUser
        {
            set
            {
                pluginUser.Value = value;
                if (pluginUser.InitialValue == null)
                    pluginUser.InitialValue = value;
            }
            get { return pluginUser.Value; }
        }

        public string PluginPassword
        {
            set
            {
                pluginPassword.Value = value;
                if (pluginPassword.InitialValue == null)
                    pluginPassword.InitialValue = value;
            }
            get { return pluginPassword.Value; }
        }

        public string PluginDomain
        {
            set
            {
                pluginDomain.Value = value;
                if (pluginDomain.InitialValue == null)
                    pluginDomain.InitialValue = value;
            }
            get { return pluginDomain.Value; }
        }

        // ###################################################################################################
        // directory security (needed by file explorer, sps and print in word)
        // ###################################################################################################

        public bool UseDirectorySecurity
        {
            set { useDirectorySecurity.Value = value; }
            get
            {
                if (useDirectorySecurity.Value.HasValue)
                    return useDirectorySecurity.Value.Value;
                return false;
            }
        }

        /// <summary>
        /// The user, domain and password are separate tracked strings, and each records its own
        /// first non-null value.
        /// </summary>
        public string DirectorySecurityUser
        {
            set
            {
                directorySecurityUser.Value = value;
                if (directorySecurityUser.InitialValue == null)
                    directorySecurityUser.InitialValue = value;
            }
            get { return directorySecurityUser.Value; }
        }

        public string DirectorySecurityDomain
        {
            set
            {
                directorySecurityDomain.Value = value;
                if (directorySecurityDomain.InitialValue == null)
                    directorySecurityDomain.InitialValue = value;
            }
            get { return directorySecurityDomain.Value; }
        }

        public string DirectorySecurityPassword
        {
            set
            {
                directorySecurityPassword.Value = value;
                if (directorySecurityPassword.InitialValue == null)
                    directorySecurityPassword.InitialValue = value;
            }
            get { return directorySecurityPassword.Value; }
        }

        // ###################################################################################################
        // print in word
        // ###################################################################################################

        public bool Debug
        {
            // Stores only this setting and does not change DebugFlags.DebugEnabled, which the
            // methods above consult for logging.
            set { debug.Value = value; }
            get
            {
                if (debug.Value.HasValue)
                    return debug.Value.Value;
                return false;
            }
        }

        public string PrintInWordButtonName
        {
            set
            {
                printInWordButtonName.Value = value;
                if (printInWordButtonName.InitialValue == null)
                    printInWordButtonName.InitialValue = value;
            }
            get { return printInWordButtonName.Value; }
        }

        public bool UseSplitButtons
        {
            set { useSplitButtons.Value = value; }
            get
            {
                if (useSplitButtons.Value.HasValue)
                    return useSplitButtons.Value.Value;
                return false;
            }
        }

        public bool UseFlyoutButtons
        {
            set { useFlyoutButtons.Value = value; }
            get
            {
                if (useFlyoutButtons.Value.HasValue)
                    return useFlyoutButtons.Value.Value;
                return false;
            }
        }

        /// <summary>
        /// XML settings use the string pattern. The same XmlDocument reference is stored as Value
        /// and, on first assignment, as InitialValue.
        /// </summary>
        public XmlDocument LineItemCountSettings
        {
            set
            {
                lineItemCountSettings.Value = value;
                if (lineItemCountSettings.InitialValue == null)
                    lineItemCountSettings.InitialValue = value;
            }
            get { return lineItemCountSettings.Value; }
        }

        public XmlDocument NavigationItemsSettings
        {
            set
            {
                navigationItemsSettings.Value = value;
                if (navigationItemsSettings.InitialValue == null)
                    navigationItemsSettings.InitialValue = value;
            }
            get { return navigationItemsSettings.Value; }
        }

        public string FileExplorerDocumentsNavBarName
        {
            set
            {
                fileExplorerDocumentsNavBarName.Value = value;
                if (fileExplorerDocumentsNavBarName.InitialValue == null)
                    fileExplorerDocumentsNavBarName.InitialValue = value;
            }
            get { return fileExplorerDocumentsNavBarName.Value; }
        }

        public string SharePointDocumentsNavBarName
        {
            set
            {
                sharePointDocumentsNavBarName.Value = value;
                if (sharePointDocumentsNavBarName.InitialValue == null)
                    sharePointDocumentsNavBarName.InitialValue = value;
            }
            get { return sharePointDocumentsNavBarName.Value; }
        }

        public string OpenDocumentButtonName
        {
            set
            {
                openDocumentButtonName.Value = value;
                if (openDocumentButtonName.InitialValue == null)
                    openDocumentButtonName.InitialValue = value;
            }
            get { return openDocumentButtonName.Value; }
        }

        /// <summary>
        /// Defaults to false while unset, like the other bool settings.
        /// </summary>
        public bool ShowOpenDocumentButton
        {
            set { showOpenDocumentButton.Value = value; }
            get
            {
                if (showOpenDocumentButton.Value.HasValue)
                    return showOpenDocumentButton.Value.Value;
                return false;
            }
        }

        public bool UseCrm4CompabilityAttributesAndEntities
        {
            set { useCrm4CompabilityAttributesAndEntities.Value = value; }
            get
            {
                if (useCrm4CompabilityAttributesAndEntities.Value.HasValue)
                    return useCrm4CompabilityAttributesAndEntities.Value.Value;
                return false;
            }
        }

        public bool UseSilverLightTemplateViewer
        {
            set { useSilverLightTemplateViewer.Value = value; }
            get
            {
                if (useSilverLightTemplateViewer.Value.HasValue)
                    return useSilverLightTemplateViewer.Value.Value;
                return false;
            }
        }

        // ###################################################################################################
        // button and navigation entities
        // ###################################################################################################

        public AdvancedList<string> PrintInWordButtonEntities
        {
            // Each button and navigation entity list is returned by reference with no setter, so
            // changes to its contents go through the AdvancedList itself.
            get { return printInWordButtonEntities; }
        }

        public AdvancedList<string> FileExplorerDocumentsEntities
        {
            get { return fileExplorerDocumentsEntities; }
        }

        public AdvancedList<string> SharePointDocumentsEntities
        {
            get { return sharePointDocumentsEntities; }
        }

        // ###################################################################################################
        // sps
        // ###################################################################################################

        public AdvancedList<string> SpsNewFolderForEntitiesDefault
        {
            // The default list and the selected list are separate, each exposed by reference for
            // in-place edits.
            get { return spsNewFolderForEntitiesDefault; }
        }

        public AdvancedList<string> SpsNewFolderForEntitiesSelected
        {
            get { return spsNewFolderForEntitiesSelected; }
        }

        #endregion
    }
}
