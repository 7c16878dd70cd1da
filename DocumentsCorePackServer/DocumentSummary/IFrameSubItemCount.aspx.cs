/*
 * Renders, inside an iframe, a script that appends record counts to navigation items on the parent
 * page and then hides that iframe. Page_Load reads the query string and requires crmServerUrl. It
 * sends the first request through the per-device bootstrap page. After a successful connection it
 * checks the license and loads LineItemCountXML from a web config entry into a static field on
 * AbstractEntityAssociater. CountScript then reads NavigationItemsXml and that XML, feeds entities
 * into one EntityAssociator through two decorators, and turns the positive counts into JavaScript.
 */
namespace DocumentsCorePackServer.DocumentSummary
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Xml;

    using ALVORIA.CrmDataProvider;
    using ALVORIA.CrmDataProvider.Licensing;
    using ALVORIA.CrmDataProvider.Titan.Settings;

    using DocumentsCorePackServer.LineItemCount;

    public class IFrameSubItemCount : Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        #region Fields

        /// <summary>
        /// Set from crmServerUrl once that parameter is known to be non-empty, and reused in the
        /// error redirect when the connection fails.
        /// </summary>
        private string serverUrl;
        #endregion

        #region Methods

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("IFrameSubItemCount.Page_Load")]
        protected void Page_Load(object sender, EventArgs e)
        {
            // Stays null unless the debugger asks to break in this project, which is why every
            // trace call below checks both conditions.
            ALVORIA.CrmDataProvider.BrimeZa.MemberDebugger pcDebug = null;
            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject())
            {
                pcDebug = ALVORIA.CrmDataProvider.BrimeZa.Debugger.Instance().StartMemberDebugging("IFrameSubItemCount.Page_Load", null);
            }

            try
            {
                // Any exception while writing these session entries is ignored so loading
                // continues; ORGNAME is written again just below.
                try
                {
                    Session["ORGNAME"] = Request.QueryString["orgname"];
                    Session["SERVERURL"] = Request.QueryString["crmServerUrl"];
                }
                catch (Exception)
                {
                }

                string s_orgname = Request.QueryString["orgname"];
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null) pcDebug.Information("orgname: " + s_orgname);
                Session["ORGNAME"] = s_orgname;

                // Parameter ermitteln
                string s_CRMServerUrl = Request.QueryString["crmServerUrl"];
                if (String.IsNullOrEmpty(s_CRMServerUrl))
                {
                    // Redirect with endResponse false does not stop the handler, so the following
                    // return is what ends processing here.
                    Response.Redirect("./../error.aspx?errnum=0&desc=QueryString missing: crmServerName&crmServerUrl=" + s_CRMServerUrl, false);
                    return;
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null) pcDebug.Information("crmservername: " + s_CRMServerUrl);
                serverUrl = s_CRMServerUrl;
                string s_TypeName = Request.QueryString["typename"];
                string s_TypeCode = Request.QueryString["type"];
                string s_ObjId = Request.QueryString["id"];

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null) pcDebug.Information("typeName: " + s_TypeName);
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null) pcDebug.Information("typeCode: " + s_TypeCode);
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null) pcDebug.Information("objId: " + s_ObjId);

                // Connection prüfen
                ManagedConnection crmCon = Controller.Instance.ManagedConnection;

                // if not already passed through bootstrapper
                if (Request.QueryString["bootStrap"] != "ok")
                {
                    // Appended to the bootstrap URL's query string. The redirectUrl inside it
                    // points back to this page, which is then expected to arrive with
                    // bootStrap=ok.
                    string sRoute = "bootStrapStart&controllerName=DocumentsCorePackServer.Controller&instanceAccessor=Instance&propertyClientIDResult=ClientNameFromBootStrapper&redirectUrl=/documentsummary/iframesubitemcount.aspx&bootStrapEnd";

                    // The path is searched in a lower-cased copy of the URL, so any casing of the
                    // page path matches.
                    string sUrl = Request.Url.ToString().ToLower();
                    int nAdditionPos = sUrl.IndexOf("/documentsummary/iframesubitemcount.aspx");

                    // start perDeviceBootStrapper
                    string perDeviceBootStrapPath = Request.Url.ToString().Substring(0, nAdditionPos);
                    // A URL of the form P + '/documentsummary/iframesubitemcount.aspx?id=1'
                    // becomes P + '/BootStrap/PerDeviceBootStrap.aspx?id=1', keeping the original
                    // query string. If the path is not found, nAdditionPos is -1, Substring
                    // throws, and the outer catch handles it.
                    perDeviceBootStrapPath += "/BootStrap/PerDeviceBootStrap.aspx";
                    perDeviceBootStrapPath += Request.Url.ToString().Substring(nAdditionPos + "/documentsummary/iframesubitemcount.aspx".Length);
                    // Starts a query string with '?' when none exists, otherwise continues the
                    // existing one with '&'.
                    if (perDeviceBootStrapPath.IndexOf("?") == -1)
                    {
                        perDeviceBootStrapPath += "?" + sRoute;
                    }
                    else
                    {
                        perDeviceBootStrapPath += "&" + sRoute;
                    }

                    Response.Redirect(perDeviceBootStrapPath, false);
                    return;
                }

                if (crmCon.ConnectionSuccess)
                {
                    // The security flag is changed first, and the connection and license are reset
                    // afterwards, all ahead of the license check below.
                    crmCon.InitParameters.WebServiceIntegratedSecurity = true;
                    crmCon.ResetConnection();
                    Controller.Instance.ManagedConnection.ResetLicense();

                    // license of dotnet assembly
                    LicenseResult license = new LicenseResult();
                    try
                    {
                        license = Controller.Instance.ManagedConnection.CheckLicense(eProduct.CRM_OUTLOOK_SYNC, Assembly.GetExecutingAssembly());
                    }
                    catch (Exception)
                    {
                        // If the license cannot be read, only an alert is registered. No count
                        // script is emitted, and the iframe is not hidden.
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "MyScript12", "alert('License of Documents Core Pack Add-On could not be determined!');", true);
                        return;
                    }

                    if (license.LicenseState == LicenseResult.eLicenseStates.LicenseError)
                    {
                        // The license message goes through JavaScriptStringEncode so quotes in it
                        // cannot end the alert's string literal.
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "MyScript12", "alert('License error in Documents Core Pack Add-On! " + HttpUtility.JavaScriptStringEncode(license.LicenseMessage) + "');", true);
                        return;
                    }

                    if (license.UserAccessState == LicenseResult.eUserAccessStatus.NoAccess)
                    {
                        // A user without access gets no alert and no scripts at all.
                        return;
                    }

                    // LineItemCountXML is kept for the request, so the config entry of the
                    // session's organization is parsed once per request.
                    if (!IsPostBack && AbstractEntityAssociater.LineItemCountXML == null)
                    {
                        XmlDocument xmlOriginalDocument = new XmlDocument();
                        string strFile = string.Empty;
                        strFile = Controller.Instance.f_GetWebConfigEntry("LineItemCountXML");
                        if (string.IsNullOrEmpty(strFile))
                        {
                            // Without the config entry nothing is registered, so the parent sees
                            // no counts and the iframe stays visible.
                            return;
                        }
                        // Malformed XML makes LoadXml throw, and the outer catch handles it.
                        xmlOriginalDocument.LoadXml(strFile);

                        Session["xmlLineItemCount"] = xmlOriginalDocument.InnerXml;

                        // Parsed again from the same text, so the session keeps a string copy and
                        // the static field holds its own document.
                        AbstractEntityAssociater.LineItemCountXML = new XmlDocument();
                        AbstractEntityAssociater.LineItemCountXML.LoadXml(xmlOriginalDocument.InnerXml);
                    }

                    // RegisterClientScriptBlock places the count script near the start of the
                    // form. The hiding script below is a startup script placed at its end, so the
                    // counts are applied first.
                    Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "MyScript",
                        CountScript(s_TypeName, s_TypeCode, s_ObjId, pcDebug), true);

                    string sKeyCounts = " parent.document.getElementById('alvoria_LineItemIFrame').style.visibility=\"hidden\"; ";
                    Page.ClientScript.RegisterStartupScript(this.GetType(), "MyScript1", sKeyCounts, true);
                }
                else
                {
                    // Stays empty, so the error description carries only the fixed text.
                    string strMsg = string.Empty;

                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null) pcDebug.Error("Could not connect to CRM");
                    Response.Redirect("./../error.aspx?errnum=0&desc=" + "Could not connect to MS CRM Server! " + strMsg
                            + "&crmServerUrl=" + serverUrl, false);
                    return;
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null) pcDebug.Information("finished");
            }
            catch (Exception ex)
            {
                // Logs the exception and every inner exception in its chain, outermost first.
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null)
                {
                    pcDebug.Error(ex);
                    for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    {
                        pcDebug.InnerError(inner);
                    }
                    pcDebug.LastException = ex;
                }

                // When rethrowing is off, the exception is swallowed and the page renders without
                // any registered scripts.
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldRethrowExceptions())
                {
                    throw;
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null) pcDebug.Information("ExceptionHandling returning");
            }
            finally
            {
                // Runs on every exit, including the early returns and a rethrow, so member
                // debugging is always stopped once started.
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null) pcDebug.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Counts the records behind each navigation item (setting NavigationItems) of the record
        /// with the LineItemCount decorators, and gives the script that appends each count to the
        /// parent page's item. LineItemCountXML is loaded for the request before.
        /// </summary>
        public static string CountScript(string s_TypeName, string s_TypeCode, string s_ObjId, ALVORIA.CrmDataProvider.BrimeZa.MemberDebugger pcDebug)
        {
            // Every entity added below, through either decorator, lands in this one associator,
            // whose counts are built afterwards.
            EntityAssociator pEA = new EntityAssociator("NavigationItems", s_ObjId);

            AbstractEntityAssociater pActualNavEntity = new ConcreteEntityDecorator(pEA);

            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null) pcDebug.Information("[concrete activities] ********************");
            string sRelation = null;
            foreach (XmlNode pNavItem in AbstractEntityAssociater.NavigationItemsXml.DocumentElement.ChildNodes)
            {
                // These three navigation items are skipped in this loop and get no entity of their
                // own.
                if (pNavItem.Name == "navActivities" || pNavItem.Name == "navActivityHistory" || pNavItem.Name == "alvoria_emailsignaturelink")
                {
                    continue;
                }

                string sNodeName = pNavItem.Name;
                // Reset on each item so a relation found for an earlier item is not carried over.
                sRelation = null;

                // When the item has a first child not named "inner", that child's name becomes the
                // entity name, and a relation is looked up for it under the DocumentSummary
                // element whose Name equals s_TypeName. Otherwise the item's own name is used with
                // no relation.
                if (pNavItem.FirstChild != null && pNavItem.FirstChild.Name != "inner")
                {
                    sNodeName = pNavItem.FirstChild.Name;

                    // check for relation
                    XmlNode pRelation = DSA.Core.Utilities.FindEntityInXMLByAttributeForUniqueCode(
                        "Name",
                        pNavItem.FirstChild.Name,
                        "Entity",
                        AbstractEntityAssociater.LineItemCountXML.DocumentElement.SelectNodes(string.Format("DocumentSummary[@Name={0}]", ToXPathLiteral(s_TypeName))),
                        true);
                    if (pRelation != null)
                    {
                        // Takes the second child's text. A relation node with fewer than two
                        // children makes this throw, and Page_Load's catch handles it.
                        sRelation = pRelation.ChildNodes[1].InnerText;
                    }
                }

                pActualNavEntity.AddEntity(sNodeName, sRelation, s_ObjId, s_TypeCode, pNavItem);
            }

            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ShouldBreakInThisProject() && pcDebug != null) pcDebug.Information("[activity-activities] ********************");
            // The same associator is wrapped again so one "inner" entity, with empty relation and
            // no XML node, is added for activities.
            pActualNavEntity = new ActivityEntityDecorator(pEA);
            pActualNavEntity.AddEntity("inner", string.Empty, s_ObjId, s_TypeCode, null);

            // Called only after all entities are added, before the per-associator counts are read.
            pEA.BuildHTMLCounts();
            string sKeyCounts = string.Empty;
            foreach (CRMEntityHTMLAssociator pAssoc in pEA.EntityAssociaterList.Values)
            {
                foreach (KeyValuePair<string, int> kvp in pAssoc)
                {
                    // Items with a zero count are left unchanged on the parent page.
                    if (kvp.Value > 0)
                    {
                        // For key "navX" with count 3, the parent element with id navX has the
                        // text of its second child's first node changed from "Contacts" to
                        // "Contacts (3)". The key is encoded before being placed in the quoted id,
                        // and the script does nothing when no element has that id.
                        sKeyCounts += string.Format(" var hello = parent.document.getElementById('{0}');  if (hello != null)  hello.childNodes[1].firstChild.data = hello.childNodes[1].firstChild.data + ' (" + kvp.Value.ToString() + ")'; ", HttpUtility.JavaScriptStringEncode(kvp.Key));
                    }
                }
            }
            // When no count is positive, an empty string is returned and an empty script block is
            // registered.
            return sKeyCounts;
        }

        /// <summary>
        /// Builds an XPath string literal that represents the given value.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            // A null value becomes the empty literal ''.
            if (value == null)
            {
                value = string.Empty;
            }

            if (value.IndexOf('\'') == -1)
            {
                return "'" + value + "'";
            }

            // Double quotes are used when the value contains an apostrophe but no double quote, so
            // O'Brien becomes "O'Brien".
            if (value.IndexOf('"') == -1)
            {
                return "\"" + value + "\"";
            }

            // When both quote kinds occur, the value is split at each apostrophe, so a'b"c becomes
            // concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
        #endregion
    }
}
