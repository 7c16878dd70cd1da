/*
 * Reads connection settings from an InitParameters.dat file beside the executable, deletes that
 * file, attaches the settings to a ManagedConnection, and runs TemplateImporter over a set of Word
 * templates. The first argument picks the set. "folder" takes every .dot, .docx and .docm file
 * under the folder in the second argument, including subfolders. "files" takes each later argument
 * as a file path. The process exits with 0 when every template imported and with -1 otherwise. On
 * a failed import it first writes TemplateImporterErrorReport.txt beside the executable with one
 * "path||message" line per failed template. Logging is set up before anything else, so every later
 * step can write to the debug log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Titan.Settings;
using System.IO;
using DirectoryInfo = System.IO.DirectoryInfo;
using ALVORIA.CrmDataProvider.Helper;
using System.Runtime.Serialization.Formatters.Binary;
using ALVORIA.CrmDataProvider.BrimeZa;
namespace TemplateImporter
{
    using ALVORIA.TemplateImportManager;

    class Program
    {
        /// <summary>
        /// Returns null only when the formatter throws a SerializationException. A missing file, an
        /// I/O error, or content that deserializes to something other than InitParameters throws
        /// instead, and Main's outer catch handles it.
        /// </summary>
        private static InitParameters DeserializeInitParameters(string path)
        {
            if(DebugManager.DebugEnabled)
            {
                ManagedConnection.Instance.DebugMsg("DeserializeInitParameters");
            }
            InitParameters param = null;
            // FileMode.Open requires the file to exist already, and it throws before the try is
            // entered, so the finally has no stream to close in that case.
            FileStream fs = new FileStream(path, FileMode.Open);
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                param = (InitParameters)formatter.Deserialize(fs);
                return param;
            }
            catch (System.Runtime.Serialization.SerializationException e)
            {
                if (DebugManager.DebugEnabled)
                {
                    ManagedConnection.Instance.DebugMsg("Error: " + e.Message + System.Environment.NewLine + e.StackTrace);
                }
                // Main turns this null into its "Could not deserialize InitParameters" exception,
                // which ends the run with -1.
                return null;
            }
            finally
            {
                // Runs on both the success return and the null return, releasing the file so Main
                // can delete it afterwards.
                fs.Close();
            }
        }

        [MethodName("Main")]
        static void Main(string[] args)
        {
            Console.WriteLine("DocumentsCorePack for MS CRM 2013 Template Importer");
            Console.WriteLine("Please don't close this window!");
            try
            {
                try
                {
                    string debugPath = string.Empty;
                    try
                    {
                        // Removing the module's file name from the assembly location leaves its
                        // directory, and Parent moves one level up. Logs therefore go to the
                        // folder above the one holding the executable.
                        debugPath = new DirectoryInfo(System.Reflection.Assembly.GetExecutingAssembly().Location.Replace(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name, "")).Parent.FullName;
                        Console.WriteLine("Log location: " + debugPath);
                    }
                    catch
                    {
                    }
                    // If resolving the path threw, debugPath stays empty and the debug manager
                    // keeps whatever path it had.
                    if (!string.IsNullOrEmpty(debugPath))
                    {
                        DebugManager.SetDebugPath(debugPath);
                    }
                    // Debugging is forced on here, so every later DebugEnabled check is true and
                    // currentDebugger is set.
                    DebugManager.DebugEnabled = true;
                    DebugManager.InitStaticDebugFile("TemplateImporter_static.log");
                    DebugManager.GetDebugManager().DebugFileName = "TemplateImporter.log";
                    DebugManager.GetDebugManager().StartMemberDebugging("TemplateImporter.Main", "init");
                    // Without arguments Main just returns: the finally stops debugging and the
                    // exit code is 0.
                    if (args.Length == 0)
                    {
                        return;
                    }
                    IDebugger currentDebugger = null;
                    if (DebugManager.DebugEnabled)
                    {
                        currentDebugger = DebugManager.GetDebugManager().StartMemberDebugging("TemplateImporter", null);
                    }
                    // The parameter file is looked up in the executable's own directory, not in
                    // the parent directory used for logs.
                    string path = Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().Location.Replace(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name, ""), "InitParameters.dat");
                    if(DebugManager.DebugEnabled && currentDebugger!=null)
                    {
                        currentDebugger.Information("deserialize initparameters from: " + path);
                    }
                    InitParameters param = DeserializeInitParameters(path);
                    if (param == null)
                    {
                        if (DebugManager.DebugEnabled && currentDebugger != null)
                        {
                            currentDebugger.Information("deserialize failed");
                        }
                        throw new Exception("Could not deserialize InitParameters");
                    }
                    if (DebugManager.DebugEnabled && currentDebugger != null)
                    {
                        currentDebugger.Information("serialize complete");
                    }
                    // The file is consumed on use. A second run without a fresh InitParameters.dat
                    // fails when the stream is opened and exits with -1.
                    File.Delete(path);
                    ManagedConnection conn = ManagedConnection.GetManagedConnection(eProduct.DocumentProcessing, eProductType.MSCRM2013);
                    conn.InitParameters = param;
                    // Any first argument other than "folder" or "files" falls through both
                    // branches, so Main returns normally with exit code 0.
                    if (args[0] == "folder")
                    {
                        if (DebugManager.DebugEnabled && currentDebugger != null)
                        {
                            currentDebugger.Information("Using folders");
                        }
                        // The folder mode needs a second argument naming the root folder.
                        string folder = args[1];
                        if (DebugManager.DebugEnabled && currentDebugger != null)
                        {
                            currentDebugger.Information("Folder: " + folder);
                        }
                        DirectoryInfo info = new DirectoryInfo(folder);
                        List<FileInfo> fileInfos = new List<FileInfo>();
                        // On Windows a pattern with a three-letter extension also matches longer
                        // extensions that start with it, so "*.dot" picks up .dotx and .dotm as
                        // well. Those are then opened as Word packages in Uploaddoc. Files are
                        // listed by pattern, all .dot matches first, then .docx, then .docm. Each
                        // file's immediate folder name becomes its alvoria_group.
                        fileInfos.AddRange(info.GetFiles("*.dot", SearchOption.AllDirectories));
                        fileInfos.AddRange(info.GetFiles("*.docx", SearchOption.AllDirectories));
                        fileInfos.AddRange(info.GetFiles("*.docm", SearchOption.AllDirectories));
                        TemplateImporter importer = new TemplateImporter(conn, fileInfos.ToArray());
                        if (DebugManager.DebugEnabled && currentDebugger != null)
                        {
                            currentDebugger.Information("Perform import");
                        }
                        // The handler is attached before PerformImport so its progress messages
                        // reach the console while the import runs.
                        importer.UpdateProgress += new EventHandler<ProgressMessageEventArgs>(importer_UpdateProgress);
                        importer.PerformImport();
                        if (DebugManager.DebugEnabled && currentDebugger != null)
                        {
                            currentDebugger.Information("after perform import: " + importer.CompletedSuccessfully());
                        }
                        if (!importer.CompletedSuccessfully())
                        {
                            if (DebugManager.DebugEnabled && currentDebugger != null)
                            {
                                currentDebugger.Information("import was not successfull");
                            }
                            // The report sits beside the executable. Any report from an earlier
                            // run is deleted first, so the file only describes this run.
                            string errorfile = Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().Location.Replace(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name, ""), "TemplateImporterErrorReport.txt");
                            if (DebugManager.DebugEnabled && currentDebugger != null)
                            {
                                currentDebugger.Information("path to error report");
                            }
                            if (File.Exists(errorfile))
                            {
                                File.Delete(errorfile);
                            }
                            StreamWriter writer = File.CreateText(errorfile);
                            foreach (KeyValuePair<string, string> kvp in importer.GetErrorDocuments())
                            {
                                // Each entry is the failed template's full path and the failure
                                // message, joined by "||", one template per line.
                                writer.WriteLine(kvp.Key + "||" + kvp.Value);
                            }
                            writer.Flush();
                            writer.Close();
                            if (DebugManager.DebugEnabled && currentDebugger != null)
                            {
                                currentDebugger.Information("error report written. exit with -1");
                            }
                            // Environment.Exit ends the process from inside the try, so the outer
                            // finally's StopMemberDebugging does not run on this path.
                            System.Environment.Exit(-1);
                        }
                        else
                        {
                            if (DebugManager.DebugEnabled && currentDebugger != null)
                            {
                                currentDebugger.Information("import was successfull. exit with 0");
                            }
                            System.Environment.Exit(0);
                        }
                    }
                    else if (args[0] == "files")
                    {
                        if (DebugManager.DebugEnabled && currentDebugger != null)
                        {
                            currentDebugger.Information("Using files");
                        }
                        List<FileInfo> fileInfos = new List<FileInfo>();
                        // Arguments from index 1 on are taken as given. Nothing here checks that
                        // they exist or have a template extension.
                        for (int i = 1; i < args.Length; i++)
                        {
                            if (DebugManager.DebugEnabled && currentDebugger != null)
                            {
                                currentDebugger.Information("add file: " + args[i]);
                            }
                            fileInfos.Add(new FileInfo(args[i]));
                        }
                        // No UpdateProgress handler is attached in this mode, so nothing is
                        // written to the console during the import.
                        TemplateImporter importer = new TemplateImporter(ManagedConnection.Instance, fileInfos.ToArray());
                        if (DebugManager.DebugEnabled && currentDebugger != null)
                        {
                            currentDebugger.Information("Perform import");
                        }
                        importer.PerformImport();
                        if (DebugManager.DebugEnabled && currentDebugger != null)
                        {
                            currentDebugger.Information("after perform import: " + importer.CompletedSuccessfully());
                        }
                        // The reporting and exit codes here match the folder mode: a report plus
                        // -1 on any failure, 0 on full success.
                        if (!importer.CompletedSuccessfully())
                        {
                            if (DebugManager.DebugEnabled && currentDebugger != null)
                            {
                                currentDebugger.Information("import was not successfull");
                            }
                            string errorfile = Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().Location.Replace(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name, ""), "TemplateImporterErrorReport.txt");
                            if (DebugManager.DebugEnabled && currentDebugger != null)
                            {
                                currentDebugger.Information("path to error report");
                            }
                            if (File.Exists(errorfile))
                            {
                                File.Delete(errorfile);
                            }
                            StreamWriter writer = File.CreateText(errorfile);
                            foreach (KeyValuePair<string, string> kvp in importer.GetErrorDocuments())
                            {
                                writer.WriteLine(kvp.Key + "||" + kvp.Value);
                            }
                            writer.Flush();
                            writer.Close();
                            if (DebugManager.DebugEnabled && currentDebugger != null)
                            {
                                currentDebugger.Information("error report written. exit with -1");
                            }
                            System.Environment.Exit(-1);
                        }
                        else
                        {
                            if (DebugManager.DebugEnabled && currentDebugger != null)
                            {
                                currentDebugger.Information("import was successfull. exit with 0");
                            }
                            System.Environment.Exit(0);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception reaching here, including a missing or unreadable parameter
                    // file or a missing folder argument, is logged with its stack trace and
                    // printed. The process then exits with -1.
                    DebugManager.GetDebugManager().Error(e);
                    Console.WriteLine(e.Message + System.Environment.NewLine + e.StackTrace);
                    if (e.InnerException != null)
                    {
                        Console.WriteLine(e.InnerException.Message);
                    }
                    System.Environment.Exit(-1);
                }
            }
            finally
            {
                // Reached only when Main returns normally, that is with no arguments or an unknown
                // mode. Every other path leaves through Environment.Exit first.
                DebugManager.GetDebugManager().StopMemberDebugging("Install.EntryPoint exit");
            }
        }

        /// <summary>
        /// Prints each progress message from the importer as its own console line.
        /// </summary>
        static void importer_UpdateProgress(object sender, ProgressMessageEventArgs e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
