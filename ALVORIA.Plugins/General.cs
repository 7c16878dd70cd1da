/*
 * Helpers for plugins on the CRM organization service: writing debug text into debug records,
 * reading the debug on/off setting, and compressing or decompressing strings. Every method takes
 * the same static lock, so within one process a log write, a settings read and a compression never
 * overlap. ReadLogStatus also switches Debugger.DebuggingIsActive off when logging is disabled,
 * which affects all later debugging in the process, and WriteLogtoEntity empties the builder it
 * was given once its records are created.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider.BrimeZa;

namespace ALVORIA.Plugins
{
    public static class General
    {
        private static object threadlock = new object();

        //This function writes the log message into debug records, split into chunks
        public static void WriteLogtoEntity(IOrganizationService inservice, StringBuilder inDebugmessage, string inProductname, Guid inrequestID, string inticks, int inlogfilecounter, string inPluginName, bool inBusinessogicTriggered, string nameSuffix = "")
        {
            lock (threadlock)
            {
                // i numbers the chunks within one call and counter is the start offset of the next
                // 100,000-character chunk.
                int i = 0;
                int counter = 0;
                inPluginName = inPluginName + nameSuffix;
                // An empty builder creates no record; the builder is still cleared after the loop.
                while (counter < inDebugmessage.Length)
                {
                    //Entity that will be used to store the information
                    Entity debugrecord = new Entity("alvoria_belmetixcom_debug");

                    // Naming example for plugin P with no suffix and 250,000 characters: counter 0
                    // gives P, P-0.1, P-0.2; counter 2 gives P-2, P-2.1, P-2.2, the last record
                    // holding the remaining 50,000 characters.
                    if (inlogfilecounter == 0)
                    {
                        if (i == 0)
                        {
                            debugrecord.Attributes.Add("alvoria_name", inPluginName);
                        }
                        else
                        {
                            debugrecord.Attributes.Add("alvoria_name", inPluginName + "-" + inlogfilecounter.ToString() + "." + i.ToString());
                        }
                    }
                    else
                    {
                        if (i == 0)
                        {
                            debugrecord.Attributes.Add("alvoria_name", inPluginName + "-" + inlogfilecounter.ToString());
                        }
                        else
                        {
                            debugrecord.Attributes.Add("alvoria_name", inPluginName + "-" + inlogfilecounter.ToString() + "." + i.ToString());
                        }
                    }
                    debugrecord.Attributes.Add("alvoria_ticks", inticks);
                    debugrecord.Attributes.Add("alvoria_businesslogictriggered", inBusinessogicTriggered);
                    debugrecord.Attributes.Add("alvoria_product", inProductname);
                    debugrecord.Attributes.Add("alvoria_requestid", inrequestID.ToString());

                    // A chunk is exactly 100,000 characters while more than that remains;
                    // otherwise it takes the rest, so exactly 100,000 left is still a single
                    // record.
                    if (inDebugmessage.Length > counter + 100000)
                        debugrecord.Attributes.Add("alvoria_message", inDebugmessage.ToString(counter, 100000));
                    else
                        debugrecord.Attributes.Add("alvoria_message", inDebugmessage.ToString(counter, inDebugmessage.Length - counter));

                    // Each chunk is a separate Create call; if one throws, earlier records stay
                    // and the builder is not cleared.
                    inservice.Create(debugrecord);
                    counter += 100000;
                    i++;
                }
                // Clearing lets the caller reuse the same builder without writing its text again.
                inDebugmessage.Clear();

            }
        }

        public static bool ReadLogStatus(IOrganizationService service, IDebugger inIntermediateDebugger)
        {
            // Defaults to the product setting "Plugin" and the key "debug".
            return ReadLogStatus(service, inIntermediateDebugger, "Plugin", "debug");
        }

        public static bool ReadLogStatus(IOrganizationService service, IDebugger inIntermediateDebugger, string productName, string settingsName)
        {
            lock (threadlock)
            {
                bool doLogging = false;

                try
                {
                    if (inIntermediateDebugger != null)
                    {
                        inIntermediateDebugger.Information("Read debugflag");
                    }

                    //The new debugging code will read from the setting entity
                    QueryExpression query = new QueryExpression("alvoria_belmetix_key");
                    // Keys are joined to their parent settings record, so a match needs the key
                    // name to equal settingsName and the settings name to equal productName.
                    LinkEntity link = query.AddLink("alvoria_belmetix_settings", "alvoria_belmetix_settingsid", "alvoria_belmetix_settingsid");

                    link.LinkCriteria.AddCondition("alvoria_name", ConditionOperator.Equal, productName);

                    query.Criteria.AddCondition("alvoria_name", ConditionOperator.Equal, settingsName);
                    query.ColumnSet = new ColumnSet("alvoria_keyvalue");

                    if (inIntermediateDebugger != null)
                    {
                        inIntermediateDebugger.Information("Execute debug query");
                    }
                    var rsp = service.RetrieveMultiple(query);

                    if (inIntermediateDebugger != null)
                    {
                        inIntermediateDebugger.Information("Execute debug query finished");
                    }

                    if (inIntermediateDebugger != null)
                    {
                        inIntermediateDebugger.Information("After RetrieveMultiple:" + rsp.Entities.Count);
                    }
                    // Only exactly one match is read; none or several leave logging off.
                    if (rsp.Entities.Count == 1)
                    {
                        try
                        {
                            // Compared case-insensitively, so "True" or "TRUE" also enable
                            // logging; any other text leaves it off.
                            if (rsp.Entities[0].Attributes["alvoria_keyvalue"].ToString().ToLower() == "true")
                            {
                                doLogging = true;
                            }
                        }
                        catch
                        {
                            // Reached when the key record has no value attribute; logging stays
                            // off.
                            if (inIntermediateDebugger != null)
                            {
                                inIntermediateDebugger.Information("alvoria_keyvalue attribtue was not found");
                            }
                            doLogging = false;
                        }
                    }

                    if (!doLogging)
                    {
                        // Turns debugging off for the whole Debugger, not just this call, and then
                        // calls StopMemberDebugging on the intermediate debugger.
                        Debugger.DebuggingIsActive = false;
                        if (inIntermediateDebugger != null)
                        {
                            inIntermediateDebugger.StopMemberDebugging();
                        }
                    }
                    else
                    {
                        // This product name only changes the text logged; the result is the same.
                        if (productName == "RecordCounter")
                        {
                            if (inIntermediateDebugger != null)
                            {
                                inIntermediateDebugger.Information("<------------------>License Debugging is true<------------------>");
                            }
                        }
                        else
                        {
                            if (inIntermediateDebugger != null)
                            {
                                inIntermediateDebugger.Information("<------------------>Debugging is true<------------------>");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (inIntermediateDebugger != null)
                    {
                        inIntermediateDebugger.Information("default to true, Exception reading debug flag " + ex.Message);
                    }
                    // A failure while querying the setting enables logging, returns before the
                    // final message and leaves DebuggingIsActive untouched.
                    return true;
                }

                if (inIntermediateDebugger != null)
                {
                    inIntermediateDebugger.Information("returning from readdebugflag method with value " + doLogging);
                }

                return doLogging;
            }
        }

        public static string Compress(string text)
        {
            lock (threadlock)
            {
                // Output is Base64 of a 4-byte prefix holding the UTF-8 byte count, followed by
                // the GZip data; for "abc" the prefix holds 3.
                byte[] buffer = Encoding.UTF8.GetBytes(text);
                MemoryStream ms = new MemoryStream();
                // leaveOpen is true so disposing the GZipStream, which flushes the remaining
                // compressed data, does not close ms before it is read.
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    zip.Write(buffer, 0, buffer.Length);
                }

                // Rewinds to copy all of ms from the start.
                ms.Position = 0;

                byte[] compressed = new byte[ms.Length];
                ms.Read(compressed, 0, compressed.Length);

                byte[] gzBuffer = new byte[compressed.Length + 4];
                System.Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
                // The prefix uses BitConverter's machine byte order, which Decompress reads back
                // with the same converter.
                System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
                return Convert.ToBase64String(gzBuffer);
            }
        }

        public static string Decompress(string compressedText)
        {
            lock (threadlock)
            {
                byte[] ziparr = Convert.FromBase64String(compressedText);

                using (MemoryStream ms = new MemoryStream())
                {
                    // The first 4 bytes give the uncompressed length, which sizes the output
                    // buffer; input shorter than 4 bytes throws here.
                    int msgLength = BitConverter.ToInt32(ziparr, 0);
                    ms.Write(ziparr, 4, ziparr.Length - 4);

                    byte[] buffer = new byte[msgLength];

                    // Rewound so the GZip reader starts at the first compressed byte, the prefix
                    // having been skipped when copying.
                    ms.Position = 0;
                    using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        // A single Read call fills the buffer of msgLength bytes, which is then
                        // decoded as UTF-8.
                        zip.Read(buffer, 0, buffer.Length);
                    }

                    return Encoding.UTF8.GetString(buffer);
                }
            }
        }
    }
}
