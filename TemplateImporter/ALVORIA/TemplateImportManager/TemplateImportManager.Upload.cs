using System;
using System.Collections.Generic;
using System.IO;
using ALVORIA.CrmDataProvider;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Xrm.Sdk;

namespace ALVORIA.TemplateImportManager
{
    public partial class TemplateImporter
    {
        /// <summary>
        /// True when every template of the last PerformImport was stored.
        /// </summary>
        public bool CompletedSuccessfully()
        {
            return importSucceeded;
        }

        /// <summary>
        /// The templates that failed, full path to message.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetErrorDocuments()
        {
            return TemplatesWithError;
        }

        /// <summary>
        /// Stores one template the way the config tool's export reads it back: a record
        /// alvoria_belmetix_dcptemplates (alvoria_group the name of the template's folder,
        /// alvoria_entitytype the document's Category property where it has one) with the file in
        /// a note (annotation) on it. A .docx/.docm that Word's format does not open fails here.
        /// </summary>
        bool Uploaddoc(FileInfo templatefile, out string msg)
        {
            if (DebugEnabled)
            {
                ManagedConnection.Instance.DebugMsg("TemplateImportManager.Uploaddoc " + templatefile.FullName);
            }
            Entity template = new Entity("alvoria_belmetix_dcptemplates");
            if (!templatefile.Extension.Equals(".dot", StringComparison.OrdinalIgnoreCase))
            {
                using (WordprocessingDocument document = WordprocessingDocument.Open(templatefile.FullName, false))
                {
                    if (!string.IsNullOrEmpty(document.PackageProperties.Category))
                    {
                        template["alvoria_entitytype"] = document.PackageProperties.Category;
                    }
                }
            }
            template["alvoria_name"] = Path.GetFileNameWithoutExtension(templatefile.Name);
            template["alvoria_group"] = templatefile.Directory.Name;
            Guid templateId = _iManagedConn.CrmCommunicator.Create(template);

            Entity note = new Entity("annotation");
            note["objectid"] = new EntityReference("alvoria_belmetix_dcptemplates", templateId);
            note["subject"] = templatefile.Name;
            note["isdocument"] = true;
            note["filename"] = templatefile.Name;
            note["documentbody"] = Convert.ToBase64String(File.ReadAllBytes(templatefile.FullName));
            _iManagedConn.CrmCommunicator.Create(note);
            msg = string.Empty;
            return true;
        }
    }
}
