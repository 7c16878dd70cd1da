using System;
using System.IO;
using Microsoft.Xrm.Sdk;

namespace ALVORIA.CrmDataProvider.Titan.Settings
{
    public partial class SettingsEntity
    {
        /// <summary>
        /// Keeps the configuration solution just imported (its zip file) in CRM, as a note on the
        /// settings record titled with its version.
        /// </summary>
        public void UploadCrmBackedConfiguration(string inSolutionPath, Version inVersion)
        {
            AddNote("Configuration " + inVersion, Path.GetFileName(inSolutionPath), File.ReadAllBytes(inSolutionPath));
        }

        /// <summary>
        /// Attaches a file to the settings record (a note with the document).
        /// </summary>
        internal void AddNote(string inSubject, string inFileName, byte[] inContent)
        {
            Entity note = new Entity("annotation");
            note["subject"] = inSubject;
            note["filename"] = inFileName;
            note["isdocument"] = true;
            note["documentbody"] = Convert.ToBase64String(inContent);
            note["objectid"] = new EntityReference("alvoria_belmetix_settings", settingsId);
            connection.CrmCommunicator.Create(note);
        }
    }
}
