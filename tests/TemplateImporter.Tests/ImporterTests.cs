/*
 * Tests the template importer two ways, each against a new CrmStandIn: as TemplateImporter.exe run
 * under mono, and as the TemplateImporter class called in-process. Import writes the connection
 * parameters to InitParameters.dat beside the test binaries with BinaryFormatter, starts the
 * executable in "folder" or "files" mode, and keeps its standard output in output. Template builds
 * minimal .docx files whose Category property carries the entity type. The tests then read the
 * stored records back through ManagedConnection or from the CRM's data files, or check the exit
 * code and TemplateImporterErrorReport.txt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Tests;
using Xunit;

namespace TemplateImporter.Tests
{
    /// <summary>
    /// Runs TemplateImporter.exe from the test folder, where InitParameters.dat and the error
    /// report live, so these tests run one after the other.
    /// </summary>
    public class ImporterTests : IDisposable
    {
        /// <summary>
        /// The test assembly's folder, which holds the executable, InitParameters.dat and the error
        /// report shared by all tests.
        /// </summary>
        static readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly CrmStandIn crm = new CrmStandIn();
        /// <summary>
        /// A new folder for each test instance; Dispose removes it if a test created it.
        /// </summary>
        readonly string templates = Path.Combine(Path.GetTempPath(), "templates-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Standard output of the most recent Import run.
        /// </summary>
        string output;

        public void Dispose()
        {
            crm.Dispose();
            if (Directory.Exists(templates)) Directory.Delete(templates, true);
        }

        InitParameters Parameters
        {
            // Builds a new object on each get, naming this test's CRM and organization.
            get { return new InitParameters { CrmServerUrl = crm.Url, OrganisationName = crm.Organization }; }
        }

        /// <summary>
        /// Writes InitParameters.dat as the config tool's SerializeInitParameters does, then runs the importer.
        /// </summary>
        int Import(string arguments, bool withParameters = true)
        {
            // When withParameters is false, any file already there is left as it is.
            if (withParameters)
            {
                using (FileStream fs = new FileStream(Path.Combine(bin, "InitParameters.dat"), FileMode.Create))
                {
                    // FileMode.Create truncates a file left by an earlier run.
                    new BinaryFormatter().Serialize(fs, Parameters);
                }
            }
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "TemplateImporter.exe") + "\" " + arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process p = Process.Start(psi);
            // Reads to the end before WaitForExit, so a full output pipe cannot block the
            // importer.
            output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // On Linux only the low eight bits of the exit code reach the parent, so an exit of -1
            // is seen as 255.
            return p.ExitCode;
        }

        string Template(string relativePath, string entityType)
        {
            string path = Path.Combine(templates, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (WordprocessingDocument document = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                document.AddMainDocumentPart().Document = new Document(new Body());
                // Category becomes the template's entity type, as the assertions on Welcome check.
                document.PackageProperties.Category = entityType;
            }
            return path;
        }

        [Fact]
        public void FolderImportsEveryTemplateBelowItAsTheConfigToolsExportReadsThem()
        {
            string letter = Template(Path.Combine("Letters", "Welcome.docx"), "account");
            // A second file, with a .dot name, sits beside the letter; the count of 2 below shows
            // it is imported too.
            File.WriteAllBytes(Path.Combine(templates, "Letters", "Old.dot"), new byte[] { 0xD0, 0xCF, 0x11, 0xE0 });

            Assert.Equal(0, Import("folder \"" + templates + "\""));
            // The progress line counts both files: 2 of 2.
            Assert.Contains("Import Template 2/2", output);
            // The importer deletes InitParameters.dat once it has run.
            Assert.False(File.Exists(Path.Combine(bin, "InitParameters.dat")));

            // The queries of SettingsController.ExportTemplates.
            ManagedConnection.Instance.InitParameters = Parameters;
            CrmCommunicator service = ManagedConnection.Instance.CrmCommunicator;
            QueryExpression q = new QueryExpression("alvoria_belmetix_dcptemplates");
            q.ColumnSet = new ColumnSet(true);
            q.Criteria.AddCondition("statecode", ConditionOperator.Equal, 0);
            // statecode 0 limits the query to active templates.
            var stored = service.RetrieveMultiple(q).Entities;
            Assert.Equal(2, stored.Count);
            // The name is the file name without its extension, and the group is its folder below
            // the imported root.
            Entity welcome = stored.Single(t => (string)t["alvoria_name"] == "Welcome");
            Assert.Equal("account", welcome["alvoria_entitytype"]);
            Assert.Equal("Letters", welcome["alvoria_group"]);
            QueryExpression notes = new QueryExpression("annotation");
            notes.ColumnSet = new ColumnSet("annotationid", "documentbody", "filename");
            notes.Criteria.AddCondition("isdocument", ConditionOperator.Equal, true);
            notes.Criteria.AddCondition("objectid", ConditionOperator.Equal, welcome.Id);
            Entity note = service.RetrieveMultiple(notes).Entities.Single();
            Assert.Equal("Welcome.docx", note["filename"]);
            // The note holds the file's exact bytes in base64.
            Assert.Equal(File.ReadAllBytes(letter), Convert.FromBase64String((string)note["documentbody"]));
        }

        [Fact]
        public void FilesListsAFailedFileInTheErrorReportAndExitsMinusOne()
        {
            string good = Template("Good.docx", "contact");
            string broken = Path.Combine(templates, "Broken.docx");
            File.WriteAllText(broken, "not a Word document");

            // One good file and one broken file still end in -1, seen as 255.
            Assert.Equal(255, Import("files \"" + good + "\" \"" + broken + "\""));
            string[] report = File.ReadAllLines(Path.Combine(bin, "TemplateImporterErrorReport.txt"));
            // A report line begins with the failed path and "||"; Single shows only the broken
            // file is listed.
            Assert.StartsWith(broken + "||", report.Single());
            // The good template is still stored, read straight from this organization's data file.
            Assert.Contains("<alvoria_name>Good</alvoria_name>", File.ReadAllText(Path.Combine(crm.DataFolder, crm.Organization, "alvoria_belmetix_dcptemplates.xml")));
        }

        [Fact]
        public void ASecondImportOnTheSameImporterStillImportsTheFilesAfterOneThatFailsAgain()
        {
            string good = Template("Good.docx", "contact");
            File.WriteAllText(Path.Combine(templates, "Broken.docx"), "not a Word document");
            FileInfo[] files = { new FileInfo(Path.Combine(templates, "Broken.docx")), new FileInfo(good) };
            ManagedConnection.Instance.InitParameters = Parameters;
            var importer = new ALVORIA.TemplateImportManager.TemplateImporter(ManagedConnection.Instance, files);
            var results = new List<bool>();
            importer.importCompleted += (sender, e) => results.Add(e.Successful);

            // Two runs on the same importer: each reports failure because the broken file fails
            // again.
            importer.PerformImport();
            importer.PerformImport();

            Assert.Equal(new[] { false, false }, results);
            // The error list holds one entry for the broken file, although it failed twice.
            Assert.Equal(files[0].FullName, importer.GetErrorDocuments().Single().Key);
            // Two stored records: the good file is imported on each run, once per run.
            Assert.Equal(2, ManagedConnection.Instance.CrmCommunicator.RetrieveMultiple(new QueryExpression("alvoria_belmetix_dcptemplates")).Entities.Count);
        }

        [Fact]
        public void AnImportWithoutFilesEndsInOneFailedResult()
        {
            // Built without a file list, so there is nothing to import.
            var importer = new ALVORIA.TemplateImportManager.TemplateImporter(ManagedConnection.Instance);
            var results = new List<ALVORIA.TemplateImportManager.ImportResultEventArgs>();
            importer.importCompleted += (sender, e) => results.Add(e);

            importer.PerformImport();

            // A run with no files raises exactly one completion event, with Successful false, and
            // CompletedSuccessfully agrees.
            Assert.False(results.Single().Successful);
            Assert.False(importer.CompletedSuccessfully());
        }

        [Fact]
        public void WithoutArgumentsItReturnsAtOnce()
        {
            // With no arguments and no parameters file written, the importer exits 0 without
            // starting an import.
            Assert.Equal(0, Import("", false));
            Assert.DoesNotContain("Import Template", output);
        }

        [Fact]
        public void AMissingInitParametersFileEndsInMinusOne()
        {
            // Removes the file so no parameters reach the importer; folder mode then ends in -1,
            // seen as 255.
            File.Delete(Path.Combine(bin, "InitParameters.dat"));
            Assert.Equal(255, Import("folder \"" + bin + "\"", false));
        }
    }
}
