/*
 * Imports a set of template files one at a time through Uploaddoc. Each step is reported to
 * UpdateProgress subscribers and the overall outcome to importCompleted subscribers. The
 * connection and the file array come in through the constructors, and PerformImport needs the
 * array to have been supplied. If one file fails, the error is caught, its message is recorded
 * under the file's full path, and the loop moves on. An exception that escapes the loop itself is
 * kept in LastException and reported as a failed import with no error map.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ALVORIA.CrmDataProvider;
using System.Diagnostics;
using DocumentFormat.OpenXml.Packaging;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.Web;


namespace ALVORIA.TemplateImportManager
{
    /// <summary>
    /// Carries a progress text for UpdateProgress subscribers, together with a flag for moving the
    /// progress bar.
    /// </summary>
    public class ProgressMessageEventArgs : EventArgs
    {
        public string Message { get; private set; }
        bool moveProgressBar;

        public ProgressMessageEventArgs(string message, bool moveProgressBar)
        {
            Message = message;
            this.moveProgressBar = moveProgressBar;
        }
    }
    /// <summary>
    /// Reports the end of an import: whether every file succeeded, and a map from each failed
    /// file's full path to its error message.
    /// </summary>
    public class ImportResultEventArgs : EventArgs
    {
        bool successful;
        Dictionary<string, string> templatesWithErrors;
        public bool Successful { get { return successful; } }
        public Dictionary<string, string> TemplatesWithErrors { get { return templatesWithErrors; } }

        public ImportResultEventArgs(bool successfull, Dictionary<string, string> templatesWithErrors)
        {
            successful = successfull;
            this.templatesWithErrors = templatesWithErrors;
        }
    }

    public partial class TemplateImporter
    {
        public event EventHandler<ProgressMessageEventArgs> UpdateProgress;

        /// <summary>
        /// When subscribed, this is raised once per PerformImport call, either from the outer catch
        /// or after the loop finishes.
        /// </summary>
        public event EventHandler<ImportResultEventArgs> importCompleted;
        int templateCount;
        /// <summary>
        /// PerformImport never resets this, so on the same instance the progress numbers of a later
        /// run continue from the earlier count.
        /// </summary>
        int fileCount = 0;
        FileInfo[] templates;
        ManagedConnection _iManagedConn;
        Dictionary<string, string> TemplatesWithError;
        bool importSucceeded;

        private static bool DebugEnabled
        {
            get { return ___codefort.__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0(); }
        }

        /// <summary>
        /// Returns the newest recorded exception. Reading it before any exception has been recorded
        /// indexes -1 and throws ArgumentOutOfRangeException. The setter appends, so earlier
        /// exceptions stay in exList.
        /// </summary>
        public System.Exception LastException
        {
            get
            {
                return (System.Exception)exList[exList.Count - 1];
            }
            private set
            {
                exList.Add(value);
            }
        }
        ArrayList exList = new ArrayList();
        public TemplateImporter(ManagedConnection _iManagedConn)
        {
            this._iManagedConn = _iManagedConn;
            TemplatesWithError = new Dictionary<string, string>();
        }
        public TemplateImporter(ManagedConnection _iManagedConn, FileInfo[] _templates)
            : this(_iManagedConn)
        {
            templates = _templates;
        }
        /// <summary>
        /// With three files, subscribers see "Import Template 1/3" through "Import Template 3/3".
        /// If the one-argument constructor was used, templates is null and the run ends in the
        /// outer catch.
        /// </summary>
        public void PerformImport()
        {
            if (DebugEnabled)
            {
                ManagedConnection.Instance.DebugMsg("TemplateImportManager.PerformImport");
            }
            importSucceeded = true;
            try
            {
                if (DebugEnabled)
                {
                    ManagedConnection.Instance.DebugMsg("Import " + templates.Length + " Templates");
                }
                foreach (FileInfo templatefile in templates)
                {
                    fileCount++;
                    if (UpdateProgress != null) UpdateProgress(this, new ProgressMessageEventArgs("Import Template " + fileCount + "/" + templates.Length, true));

                    if (DebugEnabled)
                    {
                        ManagedConnection.Instance.DebugMsg("TemplateImportManager.PerformImport file " + templatefile.FullName);
                    }
                    bool success = false;
                    string mesg = "No Error Message available";
                    try
                    {
                        success = Uploaddoc(templatefile, out mesg);
                    }
                    catch (System.Exception ex)
                    {
                        if (DebugEnabled)
                        {
                            ManagedConnection.Instance.DebugMsg("PerformImport Error: " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        success = false;
                        mesg = ex.Message;
                    }
                    // A single false result makes the whole run false, and it cannot become true
                    // again within that run.
                    importSucceeded &= success;
                    // A file already recorded as failed in an earlier run keeps its newest message.
                    if (!success) { TemplatesWithError[templatefile.FullName] = mesg; }
                }
            }
            catch (System.Exception ex)
            {
                LastException = ex;
                if (DebugEnabled)
                {
                    ManagedConnection.Instance.DebugMsg("PerformImport Error: " + ex.Message);
                }
                if (DebugEnabled)
                {
                    ManagedConnection.Instance.DebugMsg("PerformImport StackTrace: " + ex.StackTrace);
                }
                importSucceeded = false;
                // The null map lets subscribers tell a run that broke off apart from one where
                // only single files failed.
                if (importCompleted != null) { importCompleted(this, new ImportResultEventArgs(false, null)); }
                return;
            }
            if (importCompleted != null) { importCompleted(this, new ImportResultEventArgs(importSucceeded, TemplatesWithError)); }
        }
    }
}
