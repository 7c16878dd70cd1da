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
            Entity note = new Entity("annotation");
            note["subject"] = "Configuration " + inVersion;
            note["filename"] = Path.GetFileName(inSolutionPath);
            note["isdocument"] = true;
            note["documentbody"] = Convert.ToBase64String(File.ReadAllBytes(inSolutionPath));
            note["objectid"] = new EntityReference("alvoria_belmetix_settings", settingsId);
            connection.CrmCommunicator.Create(note);
        }
    }
}
