/*
 * Builds a lazily expanded tree of the records related to one CRM record, given by the typename
 * and id query parameters. Page_Load checks the query string and sends the first request through a
 * bootstrap page. After that it checks the CRM connection and the license, then fills the menu,
 * labels and top tree level from GetEntityNodes. Each relation node stores its fetch details in
 * DataPath, and relationsTree_DemandLoad reads that back to call GetSubNodes or GetEntityNodes.
 * Render prefixes web resource paths with strServerUrl, which Page_Load sets on every request
 * before any postback handler runs; Controller.Instance supplies the connection, translations,
 * config entries and the ShowEmptyEntities flag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Xml;
using System.IO;
using System.Web.UI;
using Infragistics.WebUI.UltraWebNavigator;
using ALVORIA.CrmDataProvider.BrimeZa;

namespace DocumentsCorePackServer.DocumentSummary
{
    public partial class DocumentSummary : System.Web.UI.Page
    {
        /// <summary>
        /// Holds the crmServerUrl query value. Page_Load sets it on every request, postbacks
        /// included. It is HTML-encoded where it goes into icon URLs and markup, URL-encoded where
        /// it is passed on as a query parameter, and used raw in the DataKey of record nodes.
        /// </summary>
        private string strServerUrl;
        /// <summary>
        /// Stays false unless an IsPolaris query value parses as a boolean. GetSubNodes passes it
        /// on in FileExplorer and SharePoint link URLs, and SetInputVars writes it into client
        /// script.
        /// </summary>
        private bool isPolaris;

        /// <summary>
        /// Runs on every request, including the postbacks raised by tree demand loading, the
        /// checkbox and the refresh button. The query checks and the strServerUrl assignment
        /// therefore run before those handlers. The license check, menu, labels and first tree
        /// level run only on the first, non-postback request.
        /// </summary>
        [MethodName("DocumentSummary.Page_Load")]
        protected void Page_Load(object sender, EventArgs e)
        {
            // Debug.Member.Start can hand back null, so every logging call in this class is
            // guarded with a null check on df.
            using (DebugFunction df = Debug.Member.Start("DocumentSummary.Page_Load"))
            {
                try
                {
                    if (df != null) df.Information("DocumentSummary.aspx start");
                    // Init CrmServerUrl
                    try
                    {
                        // to restore ManagedConnection
                        this.Session["ORGNAME"] = this.Request.QueryString["orgname"];
                        // Both Session values are stored before the parameters are validated, so
                        // they can be null when a parameter is missing. Any exception while
                        // writing them is swallowed so that the checks below still run.
                        this.Session["SERVERURL"] = this.Request.QueryString["crmServerUrl"];

                    }
                    catch (Exception) { }

                    // The required parameters are checked in a fixed order: crmServerUrl, then
                    // orgname, then typename and id. The first one missing sends the user to
                    // error.aspx, with the missing name in desc.
                    String crmServerName = this.Request.QueryString["crmServerUrl"];
                    if (String.IsNullOrEmpty(crmServerName))
                    {
                        // With false as the second argument, Redirect does not abort the thread.
                        // The return that follows is what stops the rest of Page_Load.
                        this.Response.Redirect("./../error.aspx?errnum=0&desc=" + "QueryString missing: crmServerName" + "&crmServerUrl=" + crmServerName, false);
                        return;
                    }

                    if (df != null) df.Information("crmservername: " + crmServerName);

                    // Get CrmServerUrl
                    strServerUrl = crmServerName;

                    // orgname is written into Session again after validation, which replaces the
                    // unchecked copy stored above.
                    String orgname = Request.QueryString["orgname"];
                    if (String.IsNullOrEmpty(orgname))
                    {
                        this.Response.Redirect("./../error.aspx?errnum=0&desc=" + "QueryString missing: orgname" + "&crmServerUrl=" + strServerUrl, false);
                        return;
                    }

                    if (df != null) df.Information("orgname: " + orgname);

                    // Get OrganisationName
                    Session["ORGNAME"] = orgname;

                    String typename = Request.QueryString["typename"];
                    String id = Request.QueryString["id"];
                    try
                    {
                        // Convert.ToBoolean accepts only "true" or "false", ignoring case and
                        // surrounding white space. For example "True" gives true, while "1"
                        // throws, and the empty catch then leaves isPolaris false.
                        string tmp = Request.QueryString["IsPolaris"];
                        if(!string.IsNullOrEmpty(tmp))
                        {
                            isPolaris = Convert.ToBoolean(Request.QueryString["IsPolaris"]);
                        }
                        
                    }
                    catch 
                    {
                    }

                    // The isPolaris parse runs before this check, so a request missing typename or
                    // id may already have changed isPolaris.
                    if (String.IsNullOrEmpty(typename) || String.IsNullOrEmpty(id))
                    {
                        this.Response.Redirect("./../error.aspx?errnum=0&desc=" + "QueryString missing: typename/id" + "&crmServerUrl=" + strServerUrl, false);
                        return;
                    }

                    if (df != null) df.Information("typeName: " + typename);
                    if (df != null) df.Information("objId: " + id);

                    //Bootstrap Call
                    if (Request.QueryString["bootStrap"] != "ok")
                    {
                        // Any request without bootStrap=ok is sent to PerDeviceBootStrap.aspx. The
                        // parameters between the bootStrapStart and bootStrapEnd markers name the
                        // controller, the instance accessor, the result property and a redirectUrl
                        // back to this page. Only requests that carry bootStrap=ok reach the CRM
                        // code below.
                        string bootStrapStart = "bootStrapStart&controllerName=DocumentsCorePackServer.Controller&instanceAccessor=Instance&" +
                            "propertyClientIDResult=ClientNameFromBootStrapper&redirectUrl=" +
                            "/documentsummary/documentsummary.aspx" +
                            "&bootStrapEnd";

                        // The URL is lowercased only to find the page path regardless of case.
                        // Both substrings are cut from the original URL, which keeps the casing of
                        // the host and query. Example: for base B +
                        // "/DocumentSummary/DocumentSummary.aspx?id=1", returnUrl becomes B +
                        // "/BootStrap/PerDeviceBootStrap.aspx?id=1".
                        string crmServerUrl = Request.Url.ToString().ToLower();
                        int returnUrlCount = crmServerUrl.IndexOf("/documentsummary/documentsummary.aspx");
                        string returnUrl = Request.Url.ToString().Substring(0, returnUrlCount);
                        returnUrl += "/BootStrap/PerDeviceBootStrap.aspx";
                        returnUrl += Request.Url.ToString().Substring(returnUrlCount + "/documentsummary/documentsummary.aspx".Length);

                        // The bootstrap block is appended with "?" when the copied tail has no
                        // query string, and with "&" when it does.
                        if (returnUrl.IndexOf("?") == -1)
                            returnUrl = returnUrl + "?" + bootStrapStart;
                        else
                            returnUrl = returnUrl + "&" + bootStrapStart;

                        this.Response.Redirect(returnUrl, false);
                        return;
                    }
                    //End bootstrap call
                    //Kommunikation mit MS CRM
                    if (!this.Page.IsPostBack)
                    {
                        // Controller.Instance is shared, so this connection is the one that later
                        // fetches, link building and UniqueOrganizationName also use.
                        ALVORIA.CrmDataProvider.ManagedConnection connection = Controller.Instance.ManagedConnection;
                        if (df != null) df.Information("try connection success");
                        if (connection.ConnectionSuccess)
                        {
                            if (df != null) df.Information("connection succeeded");
                            if (df != null) df.Information("reset license");
                            // The license state is reset immediately before each check, so the
                            // result below comes from this request's CheckLicense call.
                            Controller.Instance.ManagedConnection.ResetLicense();
                            // The default-constructed result is replaced by CheckLicense. If the
                            // check throws, only the outer exception message and one level of
                            // inner message go into the error page text.
                            ALVORIA.CrmDataProvider.Licensing.LicenseResult result = new ALVORIA.CrmDataProvider.Licensing.LicenseResult();

                            try
                            {
                                if (df != null) df.Information("check license");
                                result = Controller.Instance.ManagedConnection.CheckLicense(ALVORIA.CrmDataProvider.Titan.Settings.eProduct.DocumentsCorePack,
                                    System.Reflection.Assembly.GetExecutingAssembly());
                            }
                            catch (Exception exc)
                            {
                                string errTxt = exc.Message;
                                if (exc.InnerException != null)
                                    errTxt += " / " + exc.InnerException.Message;

                                if (df != null) df.Error("error check license: " + errTxt);

                                this.Response.Redirect("./../error.aspx?errnum=0&desc=" + "Error Checking License: " + errTxt + "&crmServerUrl=" + strServerUrl, false);
                                return;
                            }


                            // An invalid license state and denied user access both lead to the
                            // no-license page. Any other combination continues to build the page.
                            if (result.LicenseState == ALVORIA.CrmDataProvider.Licensing.LicenseResult.eLicenseStates.Invalid
                                || result.UserAccessState == ALVORIA.CrmDataProvider.Licensing.LicenseResult.eUserAccessStatus.Denied)
                            {
                                if (Controller.Debug && df != null)
                                {
                                    df.Error("license invalid");
                                }
                                // The result is put into Session before the redirect so that the
                                // no-license target can read it on the next request.
                                Session["lrat"] = result;
                                this.Response.Redirect("/nolicense.licresp", false);
                                return;
                            }

                        
                        // Each menu item's Tag holds a fixed key, "open", "expand" or "collapse".
                        // Its Text comes from the translation table, with the English word as the
                        // fallback.
                        if (df != null) df.Information("add menuitem: open");
                        Item openItem = new Item();
                        openItem.Text = Controller.Instance.Translation.f_translateString("dsOpen", "Open");
                        openItem.Tag = "open";
                            // These relative web resource paths are prefixed with the CRM server
                            // URL by Render once the page has been rendered.
                            openItem.ImageUrl = "/WebResources/alvoria_dcp_icon_folder16x16";
                            openItem.HoverImageUrl = "/WebResources/alvoria_dcp_icon_folder16x16";

                        uwmRightClickMenu.Items.Add(openItem);

                        if (df != null) df.Information("add menuitem: expand");
                        // The variable is reused, but each item is a new Item object, so the items
                        // already added to the menu are not changed.
                        openItem = new Item();
                        openItem.Text = Controller.Instance.Translation.f_translateString("dsExpand", "Expand");
                        openItem.Tag = "expand";

                        uwmRightClickMenu.Items.Add(openItem);

                        if (df != null) df.Information("add menuitem: collapse");
                        openItem = new Item();
                        openItem.Text = Controller.Instance.Translation.f_translateString("dsCollapse", "Collapse");
                        openItem.Tag = "collapse";

                        uwmRightClickMenu.Items.Add(openItem);

                        // The checkbox text, button tooltip and label are translated only on the
                        // first, non-postback request.
                        cbxShowEmpty.Text = Controller.Instance.Translation.f_translateString("dsEmptyEntities", "Show empty entities");
                        ibtnRefresh.ToolTip = Controller.Instance.Translation.f_translateString("dsRefresh", "Refresh");

                        lbDocsOf.Text = Controller.Instance.Translation.f_translateString("dsDocsOf", "Documents of") + " ";

                        // Only the relation nodes of the root record are built here. The records
                        // under them, and any deeper levels, are loaded when a node is expanded,
                        // through relationsTree_DemandLoad.
                        if (df != null) df.Information("getentitynodes: " + typename + "/" + id);
                        //Beziehungen zum Root-Entity holen
                        relationsTree.Nodes.AddRange(this.GetEntityNodes(typename, id));
                        }
                        else
                        {
                            // errTxt is always empty here, so the error page gets only the fixed
                            // connection message.
                            string errTxt = string.Empty;

                            if (df != null) df.Error("connect to crm failed");

                            this.Response.Redirect("./../error.aspx?errnum=0&desc=" + "Could not connect to MS CRM Server! " + errTxt + "&crmServerUrl=" + strServerUrl, false);
                            return;
                        }
                    }

                    // Runs for first loads and postbacks alike, once the query checks and the
                    // bootstrap check have passed.
                    this.Page.DataBind();

                    if (df != null) df.Information("finished");
                }
                catch (Exception exc)
                {
                    // Logs the exception and every nested inner exception. It rethrows only when
                    // Debug.ExceptionHandling is set; otherwise the page goes on to render
                    // whatever was built before the failure.
                    if (df != null)
                    {
                        df.Error(exc);
                        Exception inner = exc.InnerException;
                        while (inner != null)
                        {
                            df.InnerError(inner);
                            inner = inner.InnerException;
                        }
                        df.LastException = exc;
                    }
                    if (Debug.ExceptionHandling)
                        throw exc;
                    if (df != null) df.Information("ExceptionHandling returning");
                }
            }
        }

        /// <summary>
        /// Renders the whole page into a string first, so that web resource paths can be rewritten
        /// before anything reaches the response writer.
        /// </summary>
        [MethodName("DocumentSummary.Render")]
        protected override void Render(HtmlTextWriter writer)
        {
            using (DebugFunction df = Debug.Member.Start("DocumentSummary.Render"))
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    StringWriter sw = new StringWriter(sb);
                    HtmlTextWriter htmlWriter = new HtmlTextWriter(sw);
                    if (df != null) df.Information("***********base render");
                    base.Render(htmlWriter);
                    string html = sb.ToString();
                    if (df != null) df.Information("***********render before replace: " + html);
                    // If strServerUrl is null, for example after an early redirect, HtmlEncode
                    // returns null and the concatenation adds nothing, so the paths stay relative.
                    string encodedServerUrl = System.Web.HttpUtility.HtmlEncode(strServerUrl);
                    // Turns every "/WebResources/" path with the fixed prefix into S + that path,
                    // where S is the encoded server URL. Menu icons and the placeholder node icon
                    // are set with such relative paths.
                    html = html.Replace("/WebResources/alvoria_", encodedServerUrl + "/WebResources/alvoria_");
                    // Covers the same paths when the controls emit the slashes as the "&#47;"
                    // entity. The plain-slash replacement above does not match that form.
                    html = html.Replace("&#47;WebResources&#47;alvoria_", encodedServerUrl + "&#47;WebResources&#47;alvoria_");
                    if (df != null) df.Information("***********render after replace: " + html);
                    // The rewritten markup is written in a single call; nothing reaches the real
                    // writer if base.Render throws.
                    writer.Write(html);

                    if (df != null) df.Information("finished");
                }
                catch (Exception exc)
                {
                    if (df != null)
                    {
                        df.Error(exc);
                        Exception inner = exc.InnerException;
                        while (inner != null)
                        {
                            df.InnerError(inner);
                            inner = inner.InnerException;
                        }
                        df.LastException = exc;
                    }
                    if (Debug.ExceptionHandling)
                        throw exc;
                    if (df != null) df.Information("ExceptionHandling returning");
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against a fixed set of activity entity names. GetNodeCount
        /// uses it to choose how a relation is counted.
        /// </summary>
        private bool isActivity(string entityname)
        {
            return (entityname == "task" || entityname == "fax" || entityname == "phonecall" || entityname == "email" || entityname == "letter" ||
                entityname == "appointment" || entityname == "serviceappointment");
        }

        /// <summary>
        /// Counts the records behind one relation node. Activity entities are counted by running
        /// dataFetchXml and counting rows in the "result" table. All other entities run
        /// countFetchXml and read the number from the response. Every failure path ends in 0, which
        /// turns off the expand arrow in GetEntityNodes.
        /// </summary>
        [MethodName("GetNodeCount")]
        private int GetNodeCount(TreeNodeDetails tdt)
        {
            using (DebugFunction df = Debug.Member.Start("GetNodeCount"))
            {
                string defaultValue = "";
                int ret = 0;
                try
                {
                    if (df != null) df.Information("getnodecount start: " + tdt.ToString());

                    if (df != null) df.Information("before fetch");

                    if (isActivity(tdt.entityName))
                    {
                        if (df != null) df.Information("is activity");
                        // The [GUID] placeholder is replaced with the record id after
                        // SecurityElement.Escape has turned & < > ' and " into XML entities, so
                        // the id cannot break the fetch XML.
                        string result = Controller.Instance.ManagedConnection.CrmCommunicator.Fetch(tdt.dataFetchXml.Replace("[GUID]", System.Security.SecurityElement.Escape(tdt.guid)));
                        if (df != null) df.Information("result: " + result);
                        if (String.IsNullOrEmpty(result)) return 0;
                        if (df != null) df.Information("fetch result: " + result);

                        // Only this exact empty-resultset text short-circuits. An empty result
                        // written differently goes on to be parsed.
                        if (result != "<resultset morerecords=\"0\" />")
                        {
                            // Strips the attributes from the root element: "<resultset" is kept
                            // together with everything from the first ">" onward. For example,
                            // `<resultset morerecords="1" a="b"><result>…` becomes
                            // `<resultset><result>…`.
                            result = "<resultset" + result.Remove(0, result.IndexOf(">"));
                            DataSet ds = new DataSet();
                            StringReader sr = new StringReader(result);
                            ds.ReadXml(sr);
                            try
                            {
                                // If the response has no "result" table, the lookup yields null
                                // and the NullReferenceException is swallowed. Execution then
                                // reaches the final return 0.
                                if (df != null) df.Information("return " + ds.Tables["result"].Rows.Count.ToString());
                                return ds.Tables["result"].Rows.Count;
                            }
                            catch
                            { }
                        }
                    }
                    else
                    {
                        // A failing count fetch is swallowed and leaves result empty, which
                        // returns 0 on the next check.
                        string result = String.Empty;
                        try
                        {
                            result = Controller.Instance.ManagedConnection.CrmCommunicator.Fetch(tdt.countFetchXml.Replace("[GUID]", System.Security.SecurityElement.Escape(tdt.guid)));
                        }
                        catch { }
                        if (df != null) df.Information("result: " + result);
                        if (String.IsNullOrEmpty(result)) return 0;
                        if (df != null) df.Information("fetch result: " + result);
                        if (result != "<resultset morerecords=\"0\" />")
                        {
                            result = "<resultset" + result.Remove(0, result.IndexOf(">"));
                            DataSet ds = new DataSet();
                            StringReader sr = new StringReader(result);
                            ds.ReadXml(sr);
                            try
                            {
                                if (df != null) df.Information("return " + ds.Tables["count"].Rows[0]["count_Text"].ToString());
                                // Reads count_Text from the first row of the "count" table. A
                                // missing table or row, or text that is not numeric, is swallowed
                                // by the catch and gives 0.
                                return Convert.ToInt32(ds.Tables["count"].Rows[0]["count_Text"].ToString());
                            }
                            catch
                            { }
                        }
                    }
                    if (df != null) df.Information("return 0");
                    return 0;
                }
                catch (Exception exc)
                {
                    if (df != null)
                    {
                        df.Error(exc);
                        Exception inner = exc.InnerException;
                        while (inner != null)
                        {
                            df.InnerError(inner);
                            inner = inner.InnerException;
                        }
                        df.LastException = exc;
                    }
                    if (Debug.ExceptionHandling)
                        throw exc;
                    // ret is never changed in the try block, so this path returns 0 as well.
                    if (df != null) defaultValue = "ExceptionHandling returning defaultValue of " + ret;
                    return ret;
                }
                finally
                {
                    // defaultValue is empty on normal returns and holds the fallback text only
                    // after an exception was handled.
                    if (df != null) df.StopMemberDebugging(defaultValue);
                }

            }
        }

        /// <summary>
        /// Builds one relation node for each relation listed in the config entry "DocumentSummary"
        /// + entity name, with its record count shown in the text. Called for the root record from
        /// Page_Load and the postback handlers, and for nested records from
        /// relationsTree_DemandLoad. Any exception discards the nodes built so far and returns an
        /// empty collection, unless debug rethrowing is on.
        /// </summary>
        [MethodName("GetEntityNodes")]
        private Nodes GetEntityNodes(string relatedEntity, string id)
        {
            using (DebugFunction df = Debug.Member.Start("GetEntityNodes"))
            {
                string defaultValue = "";
                Nodes ret = new Nodes();
                try
                {
                    if (df != null) df.Information("getentitynodes start: " + relatedEntity + "/" + id);

                    Nodes nodes = new Nodes();

                    XmlDocument doc = new XmlDocument();
                    //Alle verfuegbaren Relationen aus der Config holen
                    if (df != null) df.Information("read documentsummary" + relatedEntity);
                    string configXml = Controller.Instance.f_GetWebConfigEntry("DocumentSummary" + relatedEntity);
                    if (df != null) df.Information("docsum result: " + configXml);
                    // An entity with no config entry gets no relation nodes.
                    // relationsTree_DemandLoad then shows its "no related entities" placeholder
                    // instead.
                    if (String.IsNullOrEmpty(configXml))
                        return nodes;
                    doc.LoadXml(configXml);
                    if (df != null) df.Information("loop through nodes");
                    // ChildNodes[0] must be the root element. An XML declaration or comment placed
                    // before it would become node 0 and change what is iterated.
                    foreach (XmlNode xn in doc.ChildNodes[0].ChildNodes)
                    {
                        // Each relation element needs the attributes Name, DisplayName,
                        // DisplayCollectionName, ObjectTypeCode, PrimaryField and PrimaryKey. A
                        // missing one throws NullReferenceException and empties the whole result.
                        // DisplayName is only logged.
                        string entityName = xn.Attributes["Name"].Value;
                        if (df != null) df.Information("entityname: " + entityName);
                        string displayName = xn.Attributes["DisplayName"].Value;
                        if (df != null) df.Information("displayname: " + displayName);
                        string displayCollectionName = xn.Attributes["DisplayCollectionName"].Value;
                        if (df != null) df.Information("displaycollectionname: " + displayCollectionName);
                        string objTypeCode = xn.Attributes["ObjectTypeCode"].Value;
                        if (df != null) df.Information("objtypecode: " + objTypeCode);
                        string primaryField = xn.Attributes["PrimaryField"].Value;
                        if (df != null) df.Information("primaryfield: " + primaryField);
                        string pk = xn.Attributes["PrimaryKey"].Value;
                        if (df != null) df.Information("primarykey: " + pk);
                        // The fetches are read by position: the first child holds the data fetch
                        // and the second the count fetch. A comment node placed before them would
                        // shift both.
                        string dataFetchXml = xn.ChildNodes[0].InnerText;
                        if (df != null) df.Information("datafetch: " + dataFetchXml);
                        string countFetchXml = xn.ChildNodes[1].InnerText;
                        if (df != null) df.Information("countfetch: " + countFetchXml);

                        Node subNode = new Node();
                        subNode.Text = displayCollectionName;
                        subNode.ToolTip = subNode.Text;
                        string imgUrl = string.Empty;
                        // Custom entities take their icon from icon.aspx by type code; all other
                        // entities use a gif named after the type code. Both are built on the
                        // HTML-encoded server URL.
                        if (Controller.Instance.IsCustomEntity(objTypeCode))
                        {
                            imgUrl = System.Web.HttpUtility.HtmlEncode(strServerUrl) + "/_Common/icon.aspx?objectTypeCode=" + objTypeCode + "&iconType=GridIcon&cache=1";
                        }
                        else
                        {
                            imgUrl = System.Web.HttpUtility.HtmlEncode(strServerUrl) + @"/../_imgs/ico_16_" + objTypeCode + ".gif";
                        }

                        subNode.ImageUrl =  imgUrl;
                        subNode.SelectedImageUrl =  imgUrl;
                        TreeNodeDetails tnd = new TreeNodeDetails();
                        tnd.displayCollectionName = displayCollectionName;
                        tnd.entityName = entityName;
                        tnd.dataFetchXml = dataFetchXml;
                        tnd.countFetchXml = countFetchXml;
                        tnd.guid = id;
                        tnd.imgUrl = imgUrl;
                        tnd.primaryField = primaryField;
                        tnd.primaryKey = pk;
                        tnd.typeCode = objTypeCode;
                        // Every configured relation costs one fetch round trip here, each time
                        // this level of the tree is built.
                        int nodecount = this.GetNodeCount(tnd);
                        if (nodecount > 0)
                        {
                            subNode.ShowExpand = true;
                        }
                        else
                        {
                            subNode.ShowExpand = false;
                        }
                        if (df != null) df.Information("showexpand " + subNode.ShowExpand.ToString());

                        
                        
                        // The count is appended to the collection name. For example, "Contacts"
                        // with 3 records becomes "Contacts (3)".
                        subNode.Text = subNode.Text + " (" + nodecount + ")";
                       
                        if (df != null) df.Information("nodetext: " + subNode.Text);
                        // The DataKey is "entitynode", or "entitynode|expandable" when the count
                        // is above zero.
                        subNode.DataKey = "entitynode";
                        if (subNode.ShowExpand)
                        {
                            subNode.DataKey = (subNode.DataKey) + "|expandable";
                        }

                        if (df != null) df.Information("entitynode.datakey: " + subNode.DataKey);

                        // relationsTree_DemandLoad sends a node to GetSubNodes only when its
                        // DataPath starts with "TreeNodeDetails", and rebuilds the details with
                        // TreeNodeDetails.FromString. This string must keep that prefix and
                        // round-trip through FromString.
                        subNode.DataPath = tnd.ToString();
                        if (df != null) df.Information("entitynode.datapath: " + subNode.DataPath);

                        subNode.Styles.BorderDetails.ColorLeft = System.Drawing.Color.FromArgb(234, 243, 255);
                        subNode.Styles.BorderDetails.StyleLeft = System.Web.UI.WebControls.BorderStyle.Solid;
                        subNode.Styles.BorderDetails.WidthLeft = System.Web.UI.WebControls.Unit.Pixel(1);

                        // Nodes with a count of 0 are still counted and built, but they are added
                        // only when ShowEmptyEntities is on.
                        if (nodecount != 0 || Controller.Instance.ShowEmptyEntities)
                        {
                            if (df != null) df.Information("add node");
                            nodes.Add(subNode);
                        }
                    }

                    if (df != null) df.Information("getentitynodes return count: " + nodes.Count);
                    ret = nodes;

                    if (df != null)
                    {
                        if(ret != null)
                            defaultValue = "finished with " + ret.ToString();
                        else
                            defaultValue = "finished with returnValue of NULL";
                    }
                         
                    return ret;
                }
                catch (Exception exc)
                {
                    if (df != null)
                    {
                        df.Error(exc);
                        Exception inner = exc.InnerException;
                        while (inner != null)
                        {
                            df.InnerError(inner);
                            inner = inner.InnerException;
                        }
                        df.LastException = exc;
                    }
                    if (Debug.ExceptionHandling)
                        throw exc;
                    if (df != null)
                    {
                        if(ret != null)
                            defaultValue = "ExceptionHandling returning defaultValue of " + new Nodes().ToString();
                        else
                            defaultValue = "ExceptionHandling returning defaultValue of null";
                    }
                    // A new empty collection is returned, not ret, so no partially filled list
                    // reaches the tree.
                    return new Nodes();
                }
                finally
                {
                    if (df != null) df.StopMemberDebugging(defaultValue);
                }
            }
        }


        /// <summary>
        /// Turns the rows returned by a relation's data fetch into record nodes. Each node gets a
        /// link target opened in docFrame and a DataKey carrying the type code, the id and the
        /// server-side entity URL. Records whose entity has its own DocumentSummary config can be
        /// expanded further. Any exception, such as a missing primary key column or a bad type
        /// code, empties the whole list unless debug rethrowing is on.
        /// </summary>
        [MethodName("GetSubNodes")]
        private Nodes GetSubNodes(TreeNodeDetails tdt)
        {
            using (DebugFunction df = Debug.Member.Start("GetSubNodes"))
            {

                string defaultValue = "";
                Nodes ret = new Nodes();
                try
                {
                    if (df != null) df.Information("getsubnodes start: " + tdt.ToString());
                    Nodes subNodes = new Nodes();

                    if (df != null) df.Information("before fetch");
                    string result = Controller.Instance.ManagedConnection.CrmCommunicator.Fetch(tdt.dataFetchXml.Replace("[GUID]", System.Security.SecurityElement.Escape(tdt.guid)));
                    if (df != null) df.Information("fetch result: " + result);
                    // An empty fetch response gives an empty list. The exact empty-resultset text
                    // below does the same.
                    if (String.IsNullOrEmpty(result)) return subNodes;

                    if (result != "<resultset morerecords=\"0\" />")
                    {
                        if (df != null) df.Information("result not empty");

                        // Same attribute stripping as in GetNodeCount, so that DataSet.ReadXml
                        // sees a bare resultset root.
                        result = "<resultset" + result.Remove(0, result.IndexOf(">"));
                        DataSet ds = new DataSet();
                        StringReader sr = new StringReader(result);
                        ds.ReadXml(sr);
                        if (df != null) df.Information("tables count: " + ds.Tables.Count);
                        if (ds.Tables.Count > 0)
                        {
                            if (df != null) df.Information("rowcount: " + ds.Tables["result"].Rows.Count);
                            foreach (DataRow dr in ds.Tables["result"].Rows)
                            {
                                Node subNode = new Node();
                                string imgUrl = string.Empty;
                                if (Controller.Instance.IsCustomEntity(tdt.typeCode))
                                {
                                    imgUrl = System.Web.HttpUtility.HtmlEncode(strServerUrl) + "/_Common/icon.aspx?objectTypeCode=" + tdt.typeCode + "&iconType=GridIcon&cache=1";
                                }
                                else
                                {
                                    imgUrl = System.Web.HttpUtility.HtmlEncode(strServerUrl) + @"/../_imgs/ico_16_" + tdt.typeCode + ".gif";
                                }
                                subNode.ImageUrl = imgUrl;
                                subNode.SelectedImageUrl = imgUrl;
                                
                                    
                                // A per-entity config entry can name the column to display.
                                // Without one the relation's primaryField is used. If the column
                                // is missing, the text ends up as the translated no-name marker.
                                string displayAttr = Controller.Instance.f_GetWebConfigEntry("DocumentSummaryDisplayAttribute" + tdt.entityName);
                                if (df != null) df.Information("read displayattribute " + tdt.entityName + ": " + displayAttr);
                                string displayValue = string.Empty;
                                if (String.IsNullOrEmpty(displayAttr))
                                {
                                    if (df != null) df.Information("no displayattr. use primaryfield: " + tdt.primaryField);
                                    displayAttr = tdt.primaryField;
                                }
                                
                                try
                                {
                                    displayValue = dr[displayAttr].ToString();
                                }
                                catch
                                {
                                    displayValue = "";
                                }
                                // Unlike the display column, the primary key column must exist. A
                                // missing one throws and discards every node of this call.
                                string id = dr[tdt.primaryKey].ToString();

                                // Both flags are read again for every row. A non-empty value that
                                // is not "true" or "false" makes Convert.ToBoolean throw and
                                // empties the list.
                                string strUseFx = Controller.Instance.f_GetWebConfigEntry("UseFXforDocuments");
                                if (df != null) df.Information("usefx: " + strUseFx);
                                string strUseSps = Controller.Instance.f_GetWebConfigEntry("UseSPSforDocuments");
                                if (df != null) df.Information("usesps: " + strUseSps);

                                bool useFx;
                                bool useSps;

                                if (String.IsNullOrEmpty(strUseFx))
                                {
                                    useFx = false;
                                }
                                else
                                {
                                    useFx = Convert.ToBoolean(strUseFx);
                                }

                                if (String.IsNullOrEmpty(strUseSps))
                                {
                                    useSps = false;
                                }
                                else
                                {
                                    useSps = Convert.ToBoolean(strUseSps);
                                }


                                // FileExplorer takes priority over SharePoint. When neither flag
                                // is on, the node links to NoteAttachmentSummary.aspx, which gets
                                // no IsPolaris value.
                                if (useFx)
                                {
                                    if (df != null) df.Information("usefx. targeturl: ../FileExplorer/FileExplorer.aspx?typename=" +
                                        tdt.entityName + "&id=" + id + "&IsPolaris=" + isPolaris.ToString() + "&orgname=" +
                                        Controller.Instance.ManagedConnection.InitParameters.OrganisationName);
                                    // isPolaris is concatenated through bool.ToString, so it
                                    // arrives as "True" or "False". orgname comes from the
                                    // connection, not from the request.
                                    subNode.TargetUrl = "../FileExplorer/FileExplorer.aspx?typename=" +
                                        tdt.entityName + "&id=" + id + "&IsPolaris=" + isPolaris + "&orgname=" +
                                        Controller.Instance.ManagedConnection.InitParameters.OrganisationName + "&crmServerUrl=" + System.Web.HttpUtility.UrlEncode(strServerUrl);

                                }
                                else if (useSps)
                                {
                                    if (df != null) df.Information("usesps. targeturl: ../SharePoint/SharepointLink.aspx?typename=" +
                                        tdt.entityName + "&id=" + id + "&IsPolaris=" + isPolaris.ToString() + "&orgname=" +
                                        Controller.Instance.ManagedConnection.InitParameters.OrganisationName); 
                                    subNode.TargetUrl = "../SharePoint/SharepointLink.aspx?typename=" +
                                        tdt.entityName + "&id=" + id + "&IsPolaris=" + isPolaris + "&orgname=" +
                                        Controller.Instance.ManagedConnection.InitParameters.OrganisationName+ "&crmServerUrl=" + System.Web.HttpUtility.UrlEncode(strServerUrl);

                                }
                                else
                                {
                                    if (df != null) df.Information("useattachmentsummary targeturl: " +
                                        "NoteAttachmentSummary.aspx?typename=" + tdt.entityName + "&id=" + id +
                                        "&orgname=" + Controller.Instance.ManagedConnection.InitParameters.OrganisationName);
                                    subNode.TargetUrl = "NoteAttachmentSummary.aspx?typename=" + tdt.entityName + "&id=" + id +
                                        "&orgname=" + Controller.Instance.ManagedConnection.InitParameters.OrganisationName + "&crmServerUrl=" + System.Web.HttpUtility.UrlEncode(strServerUrl);
                                }

                                // An empty display value is shown as the translated no-name text
                                // in square brackets.
                                subNode.Text = displayValue;
                                if(String.IsNullOrEmpty(subNode.Text))
                                    subNode.Text = "[" + Controller.Instance.Translation.f_translateString("dsNoName", "NONAME")+"]";

                                subNode.ToolTip = subNode.Text;

                                subNode.Styles.BorderDetails.ColorLeft = System.Drawing.Color.FromArgb(234, 243, 255);
                                subNode.Styles.BorderDetails.StyleLeft = System.Web.UI.WebControls.BorderStyle.Solid;
                                subNode.Styles.BorderDetails.WidthLeft = System.Web.UI.WebControls.Unit.Pixel(1);

                                // This DataKey is overwritten two lines below by the same fields
                                // plus the entity URL.
                                subNode.DataKey = "datanode|" + tdt.typeCode + "|" + id;
                                // int.Parse and new Guid throw FormatException when the type code
                                // is not an integer or the id is not a GUID. The whole list is
                                // then lost.
                                string secFirst = EntityUrlHelper.Instance.GetEntityUrl(int.Parse(tdt.typeCode), new Guid(id));
                                string sec = strServerUrl + "/" + secFirst;
                                // Final layout: "datanode|typeCode|id|" + strServerUrl + "/" + the
                                // entity URL, with "|expandable" added below for expandable
                                // records.
                                subNode.DataKey = "datanode|" + tdt.typeCode + "|" + id + "|" + sec; //for security
                                if (df != null) df.Information("datakey: " + subNode.DataKey);
                                subNode.TargetFrame = "docFrame";
                                if (df != null) df.Information("getconfigxml DocumentSummary" + tdt.entityName);
                                // A record becomes expandable only when its own entity has a
                                // DocumentSummary config entry. Its DataPath "entity|id" is what
                                // relationsTree_DemandLoad splits for GetEntityNodes.
                                string configXml = Controller.Instance.f_GetWebConfigEntry("DocumentSummary" + tdt.entityName);
                                if (df != null) df.Information("getconfigxml result: " + configXml);
                                if (!String.IsNullOrEmpty(configXml))
                                {
                                    if (df != null) df.Information("entity is configured for docsum. show expand");
                                    subNode.ShowExpand = true;
                                    if (subNode.ShowExpand)
                                    {
                                        subNode.DataKey = (subNode.DataKey) + "|expandable";
                                    }
                                    subNode.DataPath = tdt.entityName + "|" + id;
                                }

                                subNodes.Add(subNode);
                            }
                        }
                    }
                    ret = subNodes;
                    if (df != null)
                    {
                        if (ret != null)
                            defaultValue = "finished with " + ret.ToString();
                        else
                            defaultValue = "finished with returnValue of NULL";
                    }
                    return ret;
                }
                catch (Exception exc)
                {
                    if (df != null)
                    {
                        df.Error(exc);
                        Exception inner = exc.InnerException;
                        while (inner != null)
                        {
                            df.InnerError(inner);
                            inner = inner.InnerException;
                        }
                        df.LastException = exc;
                    }
                    if (Debug.ExceptionHandling)
                        throw exc;
                    if (df != null)
                    {
                        if (ret != null)
                            defaultValue = "ExceptionHandling returning defaultValue of " + new Infragistics.WebUI.UltraWebNavigator.Node().ToString();
                        else
                            defaultValue = "ExceptionHandling returning defaultValue of null";
                    }
                    // A fresh empty collection is returned, so rows already turned into nodes are
                    // dropped.
                    return new Nodes();
                }
                finally
                {
                    if (df != null) df.StopMemberDebugging(defaultValue);
                }
            }
        }

        /// <summary>
        /// Takes the organisation name from the shared connection's init parameters, not from the
        /// orgname query value.
        /// </summary>
        public string UniqueOrganizationName   
        {
            get
            {
                return (Controller.Instance.ManagedConnection.InitParameters.OrganisationName);
            }
        }

        /// <summary>
        /// Fills an expanded node according to its DataPath. Relation nodes (prefix
        /// "TreeNodeDetails") get their records from GetSubNodes. Record nodes ("entity|id") get
        /// their relation nodes from GetEntityNodes.
        /// </summary>
        [MethodName("relationsTree_DemandLoad")]
        protected void relationsTree_DemandLoad(object sender, WebTreeNodeEventArgs e)
        {
            using (DebugFunction df = Debug.Member.Start("relationsTree_DemandLoad"))
            {
                try
                {
                    if (df != null) df.Information("demandload start. datapath: " + e.Node.DataPath);
                    if (e.Node.DataPath.StartsWith("TreeNodeDetails"))
                    {
                        if (df != null) df.Information("demandload. GetSubNodes");
                        e.Node.Nodes.AddRange(GetSubNodes(TreeNodeDetails.FromString(e.Node.DataPath)));
                    }
                    else
                    {
                        // Empty parts are dropped, so "account|X" gives ["account", "X"]. A
                        // DataPath with fewer than two parts throws IndexOutOfRangeException,
                        // which the catch below handles.
                        string[] entityInfo = e.Node.DataPath.ToString().Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        if (df != null) df.Information("demandload. GetEntityNodes: " + entityInfo[0] + "/" + entityInfo[1]);
                        e.Node.Nodes.AddRange(GetEntityNodes(entityInfo[0], entityInfo[1]));

                        // The placeholder is added only on the record-node branch. An expanded
                        // relation node with no rows stays empty.
                        if (e.Node.Nodes.Count == 0)
                        {
                            Node subNode = new Node();
                            subNode.Styles.BorderDetails.ColorLeft = System.Drawing.Color.FromArgb(234, 243, 255);
                            subNode.Styles.BorderDetails.StyleLeft = System.Web.UI.WebControls.BorderStyle.Solid;
                            subNode.Styles.BorderDetails.WidthLeft = System.Web.UI.WebControls.Unit.Pixel(1);
                            subNode.Text = Controller.Instance.Translation.f_translateString("dsNoSubNodes", "This record has no related entities");
                            subNode.ToolTip = subNode.Text;
                            // This relative path is prefixed with the CRM server URL by Render.
                            string imgUrl = @"/WebResources/alvoria_dcp_icon_ballon16x16";
                            subNode.ImageUrl = imgUrl;
                            subNode.SelectedImageUrl = imgUrl;
                            subNode.ShowExpand = false;
                            // Disabled and without an expand arrow, so the placeholder cannot be
                            // selected or expanded.
                            subNode.Enabled = false;
                            e.Node.Nodes.Add(subNode);
                        }
                    }

                    if (df != null) df.Information("demandload end");
                    if (df != null) df.Information("finished");
                }
                catch (Exception exc)
                {
                    if (df != null)
                    {
                        df.Error(exc);
                        Exception inner = exc.InnerException;
                        while (inner != null)
                        {
                            df.InnerError(inner);
                            inner = inner.InnerException;
                        }
                        df.LastException = exc;
                    }
                    if (Debug.ExceptionHandling)
                        throw exc;
                    if (df != null) df.Information("ExceptionHandling returning");
                }
            }
        }

        /// <summary>
        /// Runs on postback after Page_Load, which skips tree building on postbacks. The top level
        /// is rebuilt here so that the new ShowEmptyEntities value applies at once.
        /// </summary>
        [MethodName("cbxShowEmpty_CheckedChanged")]
        protected void cbxShowEmpty_CheckedChanged(object sender, EventArgs e)
        {
            using (DebugFunction df = Debug.Member.Start("cbxShowEmpty_CheckedChanged"))
            {
                try
                {
                    if (df != null) df.Information("cbxShowEmptyCheckedChanged: " + cbxShowEmpty.Checked.ToString());


                    // The flag is stored on Controller.Instance, where GetEntityNodes reads it,
                    // and not on this page.
                    Controller.Instance.ShowEmptyEntities = cbxShowEmpty.Checked;

                    String typename = Request.QueryString["typename"];
                    String id = Request.QueryString["id"];
                    if (String.IsNullOrEmpty(typename) || String.IsNullOrEmpty(id))
                    {
                        this.Response.Redirect("./../error.aspx?errnum=0&desc=" + "QueryString missing: typename/id" + "&crmServerUrl=" + strServerUrl, false);
                        return;
                    }

                    if (df != null) df.Information("typeName: " + typename);
                    if (df != null) df.Information("objId: " + id);

                    if (df != null) df.Information("getentitynodes: " + typename + "/" + id);

                    // Clearing removes every expanded subtree, so the user gets the collapsed top
                    // level back.
                    this.relationsTree.Nodes.Clear();
                    this.relationsTree.Nodes.AddRange(this.GetEntityNodes(typename, id));

                    if (df != null) df.Information("finished");
                }
                catch (Exception exc)
                {
                    if (df != null)
                    {
                        df.Error(exc);
                        Exception inner = exc.InnerException;
                        while (inner != null)
                        {
                            df.InnerError(inner);
                            inner = inner.InnerException;
                        }
                        df.LastException = exc;
                    }
                    if (Debug.ExceptionHandling)
                        throw exc;
                    if (df != null) df.Information("ExceptionHandling returning");
                }
            }
        }

        /// <summary>
        /// Rebuilds the top level from fresh counts. It also copies the checkbox state into
        /// ShowEmptyEntities first, in case the two differ.
        /// </summary>
        [MethodName("ibtnRefresh_Click")]
        protected void ibtnRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            using (DebugFunction df = Debug.Member.Start("ibtnRefresh_Click"))
            {
                try
                {
                    if (df != null) df.Information("ibtnRefreshClick");
                    Controller.Instance.ShowEmptyEntities = cbxShowEmpty.Checked;

                    String typename = Request.QueryString["typename"];
                    String id = Request.QueryString["id"];
                    if (String.IsNullOrEmpty(typename) || String.IsNullOrEmpty(id))
                    {
                        this.Response.Redirect("./../error.aspx?errnum=0&desc=" + "QueryString missing: typename/id" + "&crmServerUrl=" + strServerUrl, false);
                        return;
                    }

                    if (df != null) df.Information("typeName: " + typename);
                    if (df != null) df.Information("objId: " + id);

                    if (df != null) df.Information("getentitynodes: " + typename + "/" + id);

                    // As in cbxShowEmpty_CheckedChanged, the old nodes and their expanded children
                    // are discarded before the rebuild.
                    this.relationsTree.Nodes.Clear();
                    this.relationsTree.Nodes.AddRange(this.GetEntityNodes(typename, id));

                    if (df != null) df.Information("finished");
                }
                catch (Exception exc)
                {
                    if (df != null)
                    {
                        df.Error(exc);
                        Exception inner = exc.InnerException;
                        while (inner != null)
                        {
                            df.InnerError(inner);
                            inner = inner.InnerException;
                        }
                        df.LastException = exc;
                    }
                    if (Debug.ExceptionHandling)
                        throw exc;
                    if (df != null) df.Information("ExceptionHandling returning");
                }
            }
        }


        /// <summary>
        /// Returns one script assignment statement. bool.ToString gives "True" or "False", so it is
        /// lowercased into a valid script literal, for example "… = false;".
        /// </summary>
        public string SetInputVars()
        {
            string ret = "alvoria_isPolaris = " + isPolaris.ToString().ToLower() + ";";

            return ret;
        }
    }
}
