/*
 * Compresses a single log file into a zip archive beside it, using SharpZipLib loaded at run time
 * from the folder of the executing assembly. The library's types and members are all reached
 * through reflection: ZipAssembly loads and caches the assembly, and ZipLogFile builds a
 * ZipOutputStream over a new file, adds one entry holding the whole log file and finishes the
 * archive. Calls are serialized by a static lock, and failures come back as false rather than as
 * exceptions.
 */
using System;
using System.IO;
using System.Reflection;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    public class ZipFunctions
    {
        /// <summary>
        /// Shared by every ZipLogFile call, whatever file it names, so only one archive is written
        /// at a time in the process.
        /// </summary>
        private static object threadLock = new object();

        /// <summary>
        /// Cached after the first successful load; it stays null, and loading is tried again on the
        /// next read, if LoadFile cannot be found.
        /// </summary>
        private static Assembly zipAssembly = null;

        public static Assembly ZipAssembly
        {
            get
            {
                if (zipAssembly == null)
                {
                    //  Load the assembly from the same folder as the Brimeza (CrmDataProvider) assembly
                    String strLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    strLocation = Path.Combine(strLocation, "ICSharpCode.SharpZipLib.dll");

                    // LoadFile loads from the exact path given; a missing DLL makes Invoke throw,
                    // which ZipLogFile turns into false.
                    MethodInfo info = typeof(Assembly).GetMethod("LoadFile", new[] { typeof(String) });

                    if (info != null)
                    {
                        zipAssembly = (Assembly)info.Invoke(null, new Object[] { strLocation });
                    }
                }

                return zipAssembly;
            }
        }

        /// <summary>
        ///     Function to zip given log file
        /// </summary>
        /// <param name="logFileName">Assembly Log File with abs path</param>
        public static Boolean ZipLogFile(String logFileName)
        {
            // With the date off, logs\app.log is zipped to logs\app.zip, which File.Create
            // overwrites if it already exists.
            return ZipLogFile(logFileName, false);
        }

        /// <summary>
        ///     Function to zip given log file
        /// </summary>
        /// <param name="logFileName">Assembly Log File with abs path</param>
        /// <param name="addDateToZipFileName">Bool switch whether to add date to resulting zip file name</param>
        public static Boolean ZipLogFile(String logFileName, Boolean addDateToZipFileName)
        {
            lock (threadLock) // To stop calling multiple instances of this function on the same file
            {
                Boolean retVal = false;
                Stream zipStream = null;

                try
                {
                    // Only the extension is replaced (a name without one gets ".zip" added), so the
                    // zip file never takes the log file's own path.
                    String strZipFileName = Path.ChangeExtension(logFileName, @".zip");

                    if (addDateToZipFileName)
                    {
                        // The stamp goes before the extension, so app.zip becomes
                        // app_yyyyMMdd_HH-mm-ss-fff.zip filled in with the current local time down
                        // to milliseconds.
                        strZipFileName = strZipFileName.Replace(@".zip",
                                                                @"_" + DateTime.Now.ToString("yyyyMMdd_HH-mm-ss-fff") +
                                                                @".zip");
                    }

                    // throwOnError is false, so a missing type gives null rather than an
                    // exception; if ZipAssembly itself is null this call throws and the catch
                    // returns false.
                    Type ZipOutputStreamClass = ZipAssembly.GetType("ICSharpCode.SharpZipLib.Zip.ZipOutputStream", false);
                    Type ZipEntryClass = ZipAssembly.GetType("ICSharpCode.SharpZipLib.Zip.ZipEntry", false);

                    if (ZipOutputStreamClass != null)
                    {
                        // The stream from File.Create is owned by the zip stream, which closes it
                        // further down; the finally below closes it where that is not reached.
                        Object zOus = ZipOutputStreamClass.GetConstructor(
                            new[] {typeof (Stream)}).Invoke(new Object[]
                                                                {
                                                                    zipStream = File.Create(strZipFileName)
                                                                });

                        MethodInfo miSetLevel = zOus.GetType().GetMethod("SetLevel", BindingFlags.Instance | BindingFlags.Public);

                        if (miSetLevel != null)
                        {
                            // 9 is the strongest deflate level the library accepts, on its scale
                            // of 0 to 9.
                            miSetLevel.Invoke(zOus, new Object[] {9});
                            // The entry holds only the file name, so the archive stores no folder
                            // path.
                            Object zEnt = ZipEntryClass.GetConstructor(
                                new[] {typeof (String)}).Invoke(new Object[]
                                                                    {
                                                                        Path.GetFileName(logFileName)
                                                                    });

                            PropertyInfo prop = ZipEntryClass.GetProperty("DateTime",
                                                                          BindingFlags.Instance | BindingFlags.Public);
                            // The entry's timestamp is the log file's creation time, not its last
                            // write time.
                            prop.SetValue(zEnt, File.GetCreationTime(logFileName), null);

                            using (FileStream fileStream = File.OpenRead(logFileName))
                            {
                                // The whole log is read into memory in one Read call before
                                // anything is written to the archive.
                                Byte[] tmpBytes = new Byte[fileStream.Length];
                                fileStream.Read(tmpBytes, 0, tmpBytes.Length);

                                prop = ZipEntryClass.GetProperty("Size", BindingFlags.Instance | BindingFlags.Public);
                                prop.SetValue(zEnt, fileStream.Length, null);

                                // Closed before writing so the log file is no longer held open
                                // while the archive is produced.
                                fileStream.Close();

                                MethodInfo miPutNextEntry = zOus.GetType().GetMethod("PutNextEntry",
                                                                                     BindingFlags.Instance |
                                                                                     BindingFlags.Public);
                                // Size is set before PutNextEntry so the entry header carries the
                                // uncompressed length.
                                miPutNextEntry.Invoke(zOus, new Object[] {zEnt});

                                MethodInfo miWrite = zOus.GetType().GetMethod("Write",
                                                                              BindingFlags.Instance | BindingFlags.Public, null,
                                                                              new[] { typeof(byte[]), typeof(int), typeof(int) }, null);
                                miWrite.Invoke(zOus, new Object[] {tmpBytes, 0, tmpBytes.Length});
                            }

                            MethodInfo miFinish = zOus.GetType().GetMethod("Finish", BindingFlags.Instance | BindingFlags.Public);
                            // Finish completes the archive and its directory; Close then closes
                            // the zip stream together with the file stream it wraps.
                            miFinish.Invoke(zOus, new Object[] { });

                            MethodInfo miClose = zOus.GetType().GetMethod("Close", BindingFlags.Instance | BindingFlags.Public);
                            miClose.Invoke(zOus, new Object[] { });
                        }

                        retVal = true;
                    }
                    else
                    {
                        retVal = false;
                    }
                }
                catch (Exception)
                {
                    retVal = false;
                }
                finally
                {
                    if (zipStream != null)
                    {
                        // Closes the file stream when the zip stream did not, for example after an
                        // exception; closing an already closed stream again has no effect.
                        zipStream.Close();
                    }
                }
                return retVal;
            }
        }
    }
}
