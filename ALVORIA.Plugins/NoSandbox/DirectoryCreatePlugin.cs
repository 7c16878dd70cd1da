/*
 * Runs as a CRM plugin that calls a web page for a newly created record, once for the record
 * itself and once for each subfolder configured for its entity type. Execute takes the Target
 * entity from the input parameters and the record id from the output parameters. It then reads the
 * server URL, the port, the feature flags and the credentials through GetSetting, which queries
 * setting key rows joined to a fixed settings record through the organization service. Log lines
 * from the debugger reach StaticDebugger_OnWriteLogLine, which collects them in a buffer. The
 * buffer is written out when it would pass 100,000 characters and again when Execute ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System.IO;
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.Plugins.NoSandbox.Common;
using System.Net;
using System.Runtime.InteropServices;
using BrimeZa = ALVORIA.CrmDataProvider.BrimeZa;

namespace ALVORIA.Plugins.NoSandbox
{
    public class DirectoryCreatePlugin : IPlugin
    {
        /// <summary>
        /// Created once per instance and not reset in Execute, so repeated runs of one cached
        /// instance share this ID.
        /// </summary>
        private Guid requestID = Guid.NewGuid();
        private string pluginName = "ALVORIA.Plugins.NoSandbox.DirectoryCreatePlugin";
        /// <summary>
        /// Stays null until Execute creates it from the factory; until then GetSetting returns its
        /// default value.
        /// </summary>
        private IOrganizationService service = null;
        private StringBuilder debugmessage = new StringBuilder();
        /// <summary>
        /// The tick count is left-padded with zeros to 20 digits, so for example an 18-digit value
        /// gains two leading zeros and string order matches time order.
        /// </summary>
        private string startingtick = DateTime.Now.Ticks.ToString().PadLeft(20).Replace(' ', '0');
        /// <summary>
        /// Counts how many times the buffer has been written out because it overflowed; it is
        /// passed to every WriteLogtoEntity call.
        /// </summary>
        private int logfilecounter = 0;

        public void Execute(IServiceProvider serviceProvider)
        {
            IDebugger dbg = null;
            // CRM runs a cached instance again: each run starts its own log, not an earlier run's.
            this.debugmessage = new StringBuilder();
            this.logfilecounter = 0;
            this.startingtick = DateTime.Now.Ticks.ToString().PadLeft(20).Replace(' ', '0');

            try
            {
                try
                {
                    //hook into debugger events
                    try
                    {
                        // These are static members of Debugger, so the values set here apply
                        // beyond this instance and are set again on every run.
                        BrimeZa.Debugger.DebuggingIsActive = true;
                        BrimeZa.Debugger.StackTraceLogDepth = 1;
                        BrimeZa.Debugger.Debugtarget = BrimeZa.Debugger.eDebugTarget.eEvent;

                        // Routes every log line for this request ID into the local buffer; the
                        // outer finally removes the handler again.
                        BrimeZa.Debugger.PluginDebugger(this.requestID).OnWriteLogLine += new Debugger.WriteLogLine(StaticDebugger_OnWriteLogLine);

                        dbg = BrimeZa.Debugger.PluginDebugger(this.requestID).StartMemberDebugging("DirectoryCreatePlugin.Execute");
                    }
                    catch
                    {
                        // This throw is still inside the try whose catch swallows exceptions, so
                        // it ends the run without failing the CRM operation.
                        throw new InvalidPluginExecutionException("Debugging failed to register");
                    }

                    General.ReadLogStatus(this.service, dbg);

                    IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
                    IOrganizationServiceFactory orgServFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));

                    Entity entity = null;

                    dbg.Information("********************Execute start");

                    try
                    {
                        if (BrimeZa.Debugger.DebuggingIsActive && dbg != null)
                            dbg.Information("List all Input parameters");
                        // A parameter with a null value throws on ToString; the empty catch skips
                        // that parameter and logging continues with the next one.
                        foreach (KeyValuePair<string, object> param in context.InputParameters)
                        {
                            try
                            {
                                if (BrimeZa.Debugger.DebuggingIsActive && dbg != null)
                                    dbg.Information("Parameters:" +
                                        param.Key.ToString() + "/" + param.Value.ToString());
                            }
                            catch { }
                        }
                    }
                    catch { }

                    // Only an Entity target goes on; a Target that is an EntityReference, or no
                    // Target at all, ends the run here.
                    if (context.InputParameters.Contains("Target") == true
                     && context.InputParameters["Target"] is Entity)
                    {
                        dbg.Information("properties contains target. read target");
                        entity = (Entity)context.InputParameters["Target"];
                    }
                    else
                    {
                        dbg.Information("properties doesn't contain target. return");
                        return;
                    }

                    dbg.Information("create crm service");
                    // Settings can only be read from here on, because GetSetting returns its
                    // default while the service is null.
                    this.service = orgServFactory.CreateOrganizationService(context.UserId);

                    // Callers of the one-argument GetSetting test for null, which stands for a
                    // missing setting, an unset service or a swallowed query error.
                    string url = GetSetting("DCPServerUrl");
                    if (url == null)
                    {
                        dbg.Information("DCPServerUrl could not be read. aborting...");
                        return;
                    }

                    string port = GetSetting("WebApplicationPort");
                    if (port == null)
                    {
                        dbg.Information("WebApplicationPort could not be read. aborting...");
                        return;
                    }

                    // A port value containing '|' leaves the URL as it is; otherwise a port of
                    // 8080 turns the URL into the URL followed by ':8080'.
                    if(!port.Contains("|"))
                        url += ":" + port;

                    // Convert.ToBoolean accepts only "true" or "false" in any case; any other
                    // stored value throws FormatException, which the outer catch logs before
                    // ending the run.
                    Boolean useFileExplorer = Convert.ToBoolean(GetSetting("usefxfordocuments", "false"));
                    Boolean useSPS = Convert.ToBoolean(GetSetting("usespsfordocuments", "false"));

                    // If neither flag is set, no request is sent.
                    if (!(useFileExplorer || useSPS))
                        return;

                    Guid id = Guid.Empty;
                    // new Guid throws if the output id is not in a valid GUID format, and the
                    // outer catch then ends the run.
                    if (context.OutputParameters.Contains("id"))
                        id = new Guid(context.OutputParameters["id"].ToString());
                    else
                    {
                        dbg.Information("no id in in outputcontext. aborting...");
                        return;
                    }

                    dbg.Information("entity guid: " + id.ToString());

                    string orgname = context.OrganizationName;
                    dbg.Information("orgname: " + orgname);

                    string directUrl = url;

                    // When both flags are true, the FileExplorer page wins.
                    if (useFileExplorer)
                        directUrl += "/FileExplorer/FileExplorer.aspx";

                    else if (useSPS)
                        directUrl += "/SharePoint/SharepointLink.aspx";

                    // The "B" format with ToUpper yields an id such as
                    // {3F2504E0-4F89-11D3-9A0C-0305E82C3301} in braces and upper case.
                    directUrl += "?orgname=" + orgname + "&id=" + id.ToString("B").ToUpper() + "&typeName=" + entity.LogicalName + "&noredirect=true";

                    dbg.Information("read credentials from registry");
                    string user = GetSetting("PluginUser");
                    dbg.Information("user: " + user);
                    // The stored password is passed through LicenseCryptography.DecryptData before
                    // it is used for the network credential.
                    string password = LicenseCryptography.DecryptData(GetSetting("PluginPassword"));
                    string domain = GetSetting("pluginDomain");
                    dbg.Information("domain: " + domain);

                    dbg.Information("call url: " + directUrl);

                    WebRequest req = WebRequest.Create(directUrl);
                    // 300000 ms is a five-minute timeout for the main request.
                    req.Timeout = 300000;
                    req.Credentials = new NetworkCredential(user, password, domain);
                    // GetResponse throws WebException on an HTTP error status, so a failed main
                    // request skips every subfolder request.
                    WebResponse resp = req.GetResponse();
                    dbg.Information("after response");
                    StreamReader sr = new StreamReader(resp.GetResponseStream());
                    string hostResponse = sr.ReadToEnd();
                    resp.Close();

                    dbg.Information("response output: " + hostResponse);

                    dbg.Information("check for subfolders");

                    EntitySubfolderSetting es = new EntitySubfolderSetting(entity.LogicalName);

                    // The key is "subfolder" followed by the entity's logical name, and "NOTFOUND"
                    // marks a missing setting so the subfolder list of the EntitySubfolderSetting
                    // is kept as constructed.
                    string setting = GetSetting("subfolder" + entity.LogicalName, "NOTFOUND");
                    if (setting != "NOTFOUND")
                    {
                        // Either ';' or '|' separates entries and empty ones are dropped, so
                        // "A;B||C" gives A, B and C; spaces are not trimmed.
                        string[] subs = setting.Split(new char[] { ';', '|' }, StringSplitOptions.RemoveEmptyEntries);
                        es.SubfolderList = new List<string>( subs );
                    }

                    dbg.Information("subfoldersettings: " + es.ToString());

                    // Each subfolder gets its own request built from the same URL plus a subfolder
                    // parameter, and the first failing request ends the loop through the outer
                    // catch.
                    foreach (string s in es.SubfolderList)
                    {
                        directUrl = url;

                        if (useFileExplorer)
                            directUrl += "/FileExplorer/FileExplorer.aspx";

                        else if (useSPS)
                            directUrl += "/SharePoint/SharepointLink.aspx";

                        directUrl += "?orgname=" + orgname + "&id=" + id.ToString("B").ToUpper() + "&typeName=" + entity.LogicalName + "&noredirect=true" + "&subfolder=" + s;

                        dbg.Information("before webrequest create folder: " + s + " / " + directUrl);

                        req = WebRequest.Create(directUrl);
                        req.Timeout = 300000; //5 minutes...
                        req.Credentials = new NetworkCredential(user, password, domain);
                        resp = req.GetResponse();
                        dbg.Information("after webrequest create folder: " + s);

                        sr = new StreamReader(resp.GetResponseStream());
                        hostResponse = sr.ReadToEnd();
                        resp.Close();
                    }

                }
                catch (Exception ex)
                {
                    // Every exception from the block ends here and is not rethrown, so the plugin
                    // does not fail the CRM operation.
                    if (BrimeZa.Debugger.DebuggingIsActive && dbg != null)
                        dbg.Error(ex);
                }
                finally
                {
                    // Runs after early returns too, so the buffered log is written out for every
                    // run that gets this far.
                    if (BrimeZa.Debugger.DebuggingIsActive)
                    {
                        dbg.StopMemberDebugging(null);
                        General.WriteLogtoEntity(this.service, this.debugmessage, this.pluginName, this.requestID, this.startingtick, this.logfilecounter, this.pluginName, true, "");
                    }
                }

                dbg.Information("********************Execute finished");
            }
            finally
            {
                // A delegate built from the same method and instance compares equal, so this
                // removes the handler added at the start of Execute.
                BrimeZa.Debugger.PluginDebugger(this.requestID).OnWriteLogLine -= new Debugger.WriteLogLine(StaticDebugger_OnWriteLogLine);
            }
        }

        /// <summary>
        /// Passes null as the default, so a missing setting comes back as null.
        /// </summary>
        string GetSetting(string settingName)
        {
            return GetSetting(settingName, null);
        }

        [MethodName("GetSetting")]
        string GetSetting(string settingName, string defaultReturnValue)
        {
            IDebugger dbg = null;

            // A member scope is opened only while debugging is active; otherwise dbg stays null
            // and every log call below is skipped.
            if (BrimeZa.Debugger.DebuggingIsActive)
                dbg = BrimeZa.Debugger.PluginDebugger(this.requestID).StartMemberDebugging("GetSetting");

            try
            {
                if (dbg != null) dbg.Information("GetSetting: " + settingName + "/" + defaultReturnValue);

                if (this.service == null)
                    return defaultReturnValue;

                ConditionExpression conditionExpression = new ConditionExpression();
                conditionExpression.AttributeName = "alvoria_name";
                conditionExpression.Operator = ConditionOperator.Equal;
                conditionExpression.Values.Add(settingName);

                ConditionExpression ce2 = new ConditionExpression();
                ce2.AttributeName = "alvoria_name";
                ce2.Operator = ConditionOperator.Equal;
                ce2.Values.Add("DocumentsCorePack");

                ConditionExpression ce3 = new ConditionExpression();
                ce3.AttributeName = "alvoria_producttype";
                ce3.Operator = ConditionOperator.Equal;
                ce3.Values.Add("server");              

                FilterExpression filterExpression = new FilterExpression();
                filterExpression.Conditions.Add(conditionExpression);
                filterExpression.FilterOperator = LogicalOperator.And;

                // A FilterExpression uses And by default, so a linked settings record must match
                // both the fixed name and the producttype "server".
                FilterExpression fe2 = new FilterExpression();
                fe2.Conditions.Add(ce2);
                fe2.Conditions.Add(ce3);
                
                
                QueryExpression queryExpression = new QueryExpression();
                queryExpression.ColumnSet = new ColumnSet(new string[] { "alvoria_name", "alvoria_keyvalue" });
                queryExpression.Criteria = filterExpression;
                queryExpression.EntityName = "alvoria_belmetix_key";

                // The inner join on alvoria_belmetix_settingsid keeps only key rows whose settings
                // record passes fe2.
                LinkEntity le = new LinkEntity();
                le.JoinOperator = JoinOperator.Inner;
                le.LinkCriteria = fe2;
                le.LinkFromAttributeName = "alvoria_belmetix_settingsid";
                le.LinkFromEntityName = "alvoria_belmetix_key";
                le.LinkToAttributeName="alvoria_belmetix_settingsid";
                le.LinkToEntityName = "alvoria_belmetix_settings";

                queryExpression.LinkEntities.Add(le);

                Microsoft.Xrm.Sdk.Messages.RetrieveMultipleRequest multipleRequest = new Microsoft.Xrm.Sdk.Messages.RetrieveMultipleRequest();
                multipleRequest.Query = queryExpression;

                Microsoft.Xrm.Sdk.Messages.RetrieveMultipleResponse multipleResponse = (Microsoft.Xrm.Sdk.Messages.RetrieveMultipleResponse)this.service.Execute(multipleRequest);

                if (dbg != null) dbg.Information("businessunits returned: " + multipleResponse.EntityCollection.Entities.Count.ToString());

                // Several matching rows are possible; with no ordering set, the first one returned
                // is used.
                if (multipleResponse.EntityCollection.Entities.Count == 0)
                {
                    if (dbg != null) dbg.Information("no settings returned. return default value");
                    return defaultReturnValue;
                }

                if (dbg != null) dbg.Information("setting found: " + multipleResponse.EntityCollection.Entities[0]["alvoria_keyvalue"].ToString());
                // If the first row has no alvoria_keyvalue, the indexer throws and the catch below
                // handles it like any other error.
                return multipleResponse.EntityCollection.Entities[0]["alvoria_keyvalue"].ToString();
            }
            catch (Exception ex)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && dbg != null)
                {
                    dbg.Error(ex);
                    Exception innerException = ex.InnerException;
                    // Logs the whole exception chain, from the outermost inner exception down to
                    // the innermost.
                    while (innerException != null)
                    {
                        dbg.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }
                    dbg.LastException = ex;
                }

                // The static ThrowOnException flag decides whether a query error is rethrown to
                // the caller or turned into the default value.
                if (BrimeZa.Debugger.ThrowOnException)
                    throw ex;
                else
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && dbg != null)
                        dbg.Information("ExceptionHandling returning");

                    //no exceptions here, as crm thing holding the engines
                    return defaultReturnValue;
                }
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && dbg != null)
                {
                    // Closes the scope opened at the start, on every return path.
                    dbg.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Handles each log line raised by the debugger for this request, appending it to the
        /// shared buffer.
        /// </summary>
        void StaticDebugger_OnWriteLogLine(ref string msg)
        {
            // The check counts only the message length, not the line break that AppendLine adds.
            // For example, a 99,990-character buffer and a 20-character message give 100,010, so
            // the buffer is written out and the counter goes from 0 to 1 before the message is
            // appended.
            if ((debugmessage.Length + msg.Length) > 100000)
            {
                General.WriteLogtoEntity(this.service, this.debugmessage, this.pluginName, this.requestID, this.startingtick, this.logfilecounter, this.pluginName, true, "");

                this.logfilecounter++;
            }
            this.debugmessage.AppendLine(msg);
        }
    }
}
