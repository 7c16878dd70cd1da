using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace ALVORIA.CrmDataProvider.Crm5.Solutions
{
    /// <summary>
    /// A solution file of CRM (a zip with solution.xml, customizations.xml and [Content_Types].xml)
    /// in memory: its manifest, its customizations to change, and its import into the organization
    /// of the connection.
    /// </summary>
    public class MsCrmExportedSolution
    {
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly XmlDocument solution = new XmlDocument();
        private readonly ManagedConnection connection;

        internal MsCrmExportedSolution(byte[] inZip, string inPath, ManagedConnection inConnection)
        {
            using (ZipArchive zip = new ZipArchive(new MemoryStream(inZip), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    using (Stream stream = entry.Open())
                    {
                        MemoryStream content = new MemoryStream();
                        stream.CopyTo(content);
                        files[entry.FullName] = content.ToArray();
                    }
                }
            }
            solution.Load(new MemoryStream(files["solution.xml"]));
            XmlDocument customizations = new XmlDocument();
            customizations.Load(new MemoryStream(files["customizations.xml"]));
            Customization = new MsCrmCustomizationsXML(customizations, Language);
            ImportedFromPath = inPath;
            connection = inConnection;
            ActivatePlugins = true;
        }

        public MsCrmCustomizationsXML Customization { get; private set; }

        /// <summary>
        /// The solution's language, a CRM language code (1033 when it names none).
        /// </summary>
        public int Language
        {
            get
            {
                string language = solution.DocumentElement.GetAttribute("languagecode");
                return language != "" ? int.Parse(language) : 1033;
            }
        }

        private XmlElement Manifest(string inName)
        {
            return (XmlElement)solution.SelectSingleNode("/ImportExportXml/SolutionManifest/" + inName);
        }

        internal string UniqueName
        {
            get { return Manifest("UniqueName").InnerText; }
            set { Manifest("UniqueName").InnerText = value; }
        }

        public Version Version
        {
            get { return new Version(Manifest("Version").InnerText); }
        }

        /// <summary>
        /// The file the solution was loaded from, and after an import the file that was imported.
        /// </summary>
        public string ImportedFromPath { get; private set; }

        /// <summary>
        /// The data of the last import's job (CRM's importjob), which tells the result of each
        /// solution; null when there was none.
        /// </summary>
        public string ImportDetails { get; private set; }

        /// <summary>
        /// Whether the import publishes (activates) the solution's processes and plug-in steps.
        /// </summary>
        internal bool ActivatePlugins { get; set; }

        public static MsCrmExportedSolution LoadExportedSolutionFromZip(string inPath, ManagedConnection inConnection)
        {
            return new MsCrmExportedSolution(File.ReadAllBytes(inPath), inPath, inConnection);
        }

        /// <summary>
        /// Did the import job report a failure.
        /// </summary>
        public static bool ImportJobFailed(string inImportDetails)
        {
            if (string.IsNullOrEmpty(inImportDetails))
            {
                return false;
            }
            XmlDocument details = new XmlDocument();
            details.LoadXml(inImportDetails);
            return details.SelectSingleNode("//result[@result='failure']") != null;
        }

        /// <summary>
        /// Takes out the entities the organization does not have (e.g. deleted since the export),
        /// which would fail the import.
        /// </summary>
        public void RemoveTrailingEntities(IEnumerable<EntityMetadata> inEntities)
        {
            HashSet<string> names = new HashSet<string>(inEntities.Select(e => e.LogicalName), StringComparer.OrdinalIgnoreCase);
            foreach (XmlElement entity in Customization.Document.SelectNodes("/ImportExportXml/Entities/Entity").OfType<XmlElement>().ToList())
            {
                if (entity["Name"] == null || !names.Contains(entity["Name"].InnerText))
                {
                    entity.ParentNode.RemoveChild(entity);
                }
            }
        }

        /// <summary>
        /// The solution file as it is now: its entities are its root components.
        /// </summary>
        internal byte[] ToZip()
        {
            XmlElement components = Manifest("RootComponents");
            foreach (XmlElement component in components.SelectNodes("RootComponent[@type='1']").OfType<XmlElement>().ToList())
            {
                components.RemoveChild(component);
            }
            foreach (XmlElement name in Customization.Document.SelectNodes("/ImportExportXml/Entities/Entity/Name"))
            {
                XmlElement component = (XmlElement)components.AppendChild(solution.CreateElement("RootComponent"));
                component.SetAttribute("type", "1");
                component.SetAttribute("schemaName", name.InnerText.ToLowerInvariant());
            }
            files["solution.xml"] = Encoding.UTF8.GetBytes(solution.OuterXml);
            files["customizations.xml"] = Encoding.UTF8.GetBytes(Customization.Document.OuterXml);
            MemoryStream result = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(result, ZipArchiveMode.Create, true))
            {
                foreach (KeyValuePair<string, byte[]> file in files)
                {
                    using (Stream stream = zip.CreateEntry(file.Key).Open())
                    {
                        stream.Write(file.Value, 0, file.Value.Length);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Imports the solution as it is now into the organization, as a managed (protected) one
        /// or not; the file imported is kept in the temp folder (ImportedFromPath). False when CRM
        /// refused it; ImportDetails then tells why.
        /// </summary>
        public bool ImportAsProtected(bool inProtected)
        {
            Manifest("Managed").InnerText = inProtected ? "1" : "0";
            byte[] zip = ToZip();
            ImportedFromPath = Path.Combine(Path.GetTempPath(), UniqueName + ".zip");
            File.WriteAllBytes(ImportedFromPath, zip);
            Guid importJobId = Guid.NewGuid();
            OrganizationRequest request = new OrganizationRequest("ImportSolution");
            request["CustomizationFile"] = zip;
            request["ImportJobId"] = importJobId;
            request["OverwriteUnmanagedCustomizations"] = true;
            request["PublishWorkflows"] = ActivatePlugins;
            bool success = false;
            try
            {
                connection.CrmCommunicator.Execute(request);
                success = true;
            }
            catch (Exception ex)
            {
                connection.DebugMsg("Import of solution " + UniqueName + " failed: " + ex.Message);
            }
            try
            {
                ImportDetails = (string)connection.CrmCommunicator.Retrieve("importjob", importJobId, new ColumnSet("data"))["data"];
            }
            catch (Exception ex)
            {
                ImportDetails = null;
                connection.DebugMsg("No import job of solution " + UniqueName + ": " + ex.Message);
            }
            return success;
        }
    }
}
