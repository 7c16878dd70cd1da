/*
 * Sends the browser from a CRM record to the SharePoint location of its documents. Page_Load reads
 * orgname, crmServerUrl, id and typeName from the query string. It first detours through the
 * per-device bootstrap page unless bootStrap=ok is present, then checks the license. It then asks
 * the controller's directory info for a site or folder link, depending on the SPSSaveMethod
 * setting. When SPSUseCRMListComponents is true, GetSharePointUrlForSP2013 wraps that link into a
 * CRM web resource URL hosting the SharePoint grid. With noredirect=true, each redirect is
 * replaced by a text message written to the response.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Configuration;
using System.IO;
using Microsoft.Xrm.Sdk.Metadata;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.MemberDebugging;
using ALVORIA.CrmDataProvider.Titan.Settings;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.BrimeZa;

namespace DocumentsCorePackServer.SharePoint
{
    public class SharepointLink : System.Web.UI.Page
    {
        protected HtmlForm form1;

        /// <summary>
        /// Every stopping point calls Response.Redirect(url, false) and then returns. Because
        /// endResponse is false, the request is not aborted with a ThreadAbortException, so the
        /// return is what ends processing. In noredirect mode, most checks only write a message and
        /// let processing continue.
        /// </summary>
        [MethodName("SharePointLink.Page_Load")]
        protected void Page_Load(object sender, EventArgs e)
        {
            
            #region Default Exception Handling

            // The using block scopes a debugging record named after this method, and the finally
            // stops it. An exception is logged with its whole inner chain, then rethrown or
            // swallowed according to DefaultExceptionHandling.Rethrow.
            using (DebuggingData __DEBUGGING_DATA__ = new DebuggingData("SharePointLink.Page_Load"))
            {
                try
                {

                    //Eintrag in die Session, damit man bei Auswertung von Exceptions weiß, für welche Org die Exception aufgetreten ist
                    try
                    {
                        // Any failure while writing to the session is ignored, so it cannot stop
                        // the page.
                        Session["ORGNAME"] = Request.QueryString["orgname"];
                        Session["SERVERURL"] = Request.QueryString["crmServerUrl"];
                    }
                    catch (Exception ex1) { }

                    // noredirect stays false when the parameter is missing or is not a boolean;
                    // for example, noredirect=yes keeps redirects on.
                    bool noredirect = false;

                    string NoRedirect = Request.QueryString["noredirect"];
                    if (!(String.IsNullOrEmpty(NoRedirect)))
                    {
                        bool.TryParse(NoRedirect, out noredirect);
                    }

                    #region c_url

                    String orgname = Request.QueryString["orgname"];
                    if (String.IsNullOrEmpty(orgname))
                    {
                        if (MemberDebugEnabled.Enabled)
                            __DEBUGGING_DATA__.Error("no orgname in querystring");

                        if (!noredirect)
                        {
                            // _MSCRMSERVERURL still holds its initial value here, because it is
                            // assigned only after the crmServerUrl check below.
                            Response.Redirect("./../error.aspx?errnum=0&desc=QueryString missing: orgname&crmServerUrl=" + _MSCRMSERVERURL, false);
                            return;
                        }
                        else
                        {
                            Response.Write("QueryString missing: orgname");
                        }
                    }

                    if (MemberDebugEnabled.Enabled)
                        __DEBUGGING_DATA__.Information("orgname: " + orgname);

                    // Overwrites the value stored at the top, which came from the same query
                    // parameter.
                    Session["ORGNAME"] = orgname;

                    #endregion

                    #region crmservername

                    String crmservername = Request.QueryString["crmServerUrl"];
                    if (string.IsNullOrEmpty(crmservername) && !noredirect)
                    {
                        if (!noredirect)
                        {
                            Response.Redirect("./../error.aspx?errnum=0&desc=QueryString missing: crmServerName&crmServerUrl=" + _MSCRMSERVERURL, false);
                            return;
                        }
                        else
                        {
                            Response.Write("QueryString missing: crmServerName");
                        }
                    }

                    if (MemberDebugEnabled.Enabled)
                        __DEBUGGING_DATA__.Information("crmservername: " + crmservername);

                    // Kept in the field so that the later error redirects and
                    // GetSharePointUrlForSP2013 can use it.
                    _MSCRMSERVERURL = crmservername;

                    #endregion

                    #region b_entityinfo

                    String subFolder = "";
                    String crmURL = "";

                    String id = Request.QueryString["id"];
                    String typeName = Request.QueryString["typeName"];

                    String subfolder = Request.QueryString["subfolder"];

                    // Both id and typeName are required. Each missing one is logged separately
                    // before the shared error is reported.
                    if (id == null || typeName == null)
                    {
                        if (id == null && MemberDebugEnabled.Enabled)
                            __DEBUGGING_DATA__.Error("id from querystring is null");

                        if (typeName == null && MemberDebugEnabled.Enabled)
                            __DEBUGGING_DATA__.Error("typename from querystring is null");

                        if (!noredirect)
                        {
                            Response.Redirect("./../error.aspx?errnum=0&desc=QueryString missing: typename/id&crmServerUrl=" + _MSCRMSERVERURL, false);
                            return;
                        }
                        else
                        {
                            Response.Write("QueryString missing: typename/id");
                        }
                    }

                    #endregion
                    
                    ManagedConnection mc = Controller.Instance.ManagedConnection;

                    // Every visit without bootStrap=ok is sent to the bootstrap page first. With
                    // noredirect, the detour is skipped entirely.
                    if (!noredirect && Request.QueryString["bootStrap"] != "ok")
                    {

                        // Carries the controller type, its instance accessor, the property that
                        // receives the client name and the path back to this page, framed by the
                        // bootStrapStart and bootStrapEnd markers.
                        string bootStrapper = @"bootStrapStart&controllerName=DocumentsCorePackServer.Controller&instanceAccessor=Instance&propertyClientIDResult=ClientNameFromBootStrapper&redirectUrl=/sharepoint/sharepointlink.aspx&bootStrapEnd";

                        //jetzt noch auf den richtigen Redirect-Punkt hinbiegen
                        string urlTemp = Request.Url.ToString().ToLower();
                        int startPoint = urlTemp.IndexOf("/sharepoint/sharepointlink.aspx");
                        string retPageUrl = Request.Url.ToString().Substring(0, startPoint);
                        retPageUrl = retPageUrl + "/BootStrap/PerDeviceBootStrap.aspx";
                        retPageUrl = retPageUrl + Request.Url.ToString().Substring(startPoint + "/sharepoint/sharepointlink.aspx".Length);

                        //falls der bootstrapper allein ist, noch ein ? für parameter anhängen
                        if (retPageUrl.IndexOf("?") == -1)
                        {
                            retPageUrl = retPageUrl + "?" + bootStrapper;
                        }
                        else
                        {
                            retPageUrl = retPageUrl + "&" + bootStrapper;
                        }

                        Response.Redirect(retPageUrl, false);
                        return;
                    }


                    //Licensing
                    if (mc.ConnectionSuccess)
                    {
                        Controller.Instance.ManagedConnection.ResetLicense();
                        // If CheckLicense throws in noredirect mode, lcResult stays this freshly
                        // created LicenseResult, and its default states decide the check below.
                        LicenseResult lcResult = new LicenseResult();
                        try
                        {
                            lcResult = Controller.Instance.ManagedConnection.CheckLicense(eProduct.DocLocPrevCrm6, System.Reflection.Assembly.GetExecutingAssembly());
                        }
                        catch (Exception ex1)
                        {
                            string exm = ex1.Message;
                            if (ex1.InnerException != null)
                                exm += " / " + ex1.InnerException.Message;

                            if (!noredirect)
                            {
                                // The message and server URL are URL-encoded here, so a colon,
                                // ampersand or slash in them stays inside its own parameter.
                                Response.Redirect("./../error.aspx?errnum=0&desc=" + HttpUtility.UrlEncode("Error Checking License: " + exm) + "&crmServerUrl=" + HttpUtility.UrlEncode(_MSCRMSERVERURL), false);
                                return;
                            }
                            else
                            {
                                Response.Write("Error Checking License: " + exm);
                            }
                        }

                        // An invalid license, or a user whose access is denied, ends the page. The
                        // result is stored in Session["lrat"] before the redirect to
                        // /nolicense.licresp. Unlike the other checks, this one also stops in
                        // noredirect mode.
                        if (lcResult.LicenseState == LicenseResult.eLicenseStates.Invalid || lcResult.UserAccessState == LicenseResult.eUserAccessStatus.Denied)
                        {
                            if (!noredirect)
                            {
                                Session["lrat"] = lcResult;
                                Response.Redirect("/nolicense.licresp", false);
                                return;
                            }
                            else
                            {
                                Response.Write("License Error");
                            }
                            return;
                        }

                        string spsSaveMethod = Controller.Instance.f_GetWebConfigEntry("SPSSaveMethod");

                        string spsuselistcomponents = Controller.Instance.f_GetWebConfigEntry("SPSUseCRMListComponents");
                        // An empty or non-boolean SPSUseCRMListComponents value leaves this false.
                        // Convert.ToBoolean accepts true or false in any letter case, so TRUE
                        // enables the list components.
                        bool useListComponents = false;
                        try
                        {
                            if (!string.IsNullOrEmpty(spsuselistcomponents))
                                useListComponents = Convert.ToBoolean(spsuselistcomponents);
                        }
                        catch { }

                        if (MemberDebugEnabled.Enabled)
                        {
                            if (spsuselistcomponents != null)
                                __DEBUGGING_DATA__.Information("SPSUseCRMListComponents: " + spsuselistcomponents);
                            else
                                __DEBUGGING_DATA__.Information("SPSUseCRMListComponents: NULL");

                            __DEBUGGING_DATA__.Information("SPSUseCRMListComponents_Boolean: " + useListComponents.ToString());
                        }
                        

                        // SPSSaveMethod selects the link. sites builds a site link from id and
                        // typeName, while folders or an empty value builds a folder link that also
                        // uses subfolder. Any other value builds no link and goes straight to the
                        // final log entry. A non-GUID id makes new Guid throw FormatException,
                        // which the outer catch handles.
                        if (spsSaveMethod.ToLower() == "sites")
                        {
                            // Default-URL Siteslinks generieren
                            crmURL = Controller.Instance.DirectoryInfo.SPSiteStrukturlink(new Guid(id), typeName);

                            // The link helpers report failure as text beginning with error, in any
                            // case, rather than throwing. Line breaks are flattened to spaces,
                            // each two-character pair first, so that \r\n becomes one space,
                            // because the text is placed in the desc parameter of the error page.
                            if (crmURL.ToLower().StartsWith("error"))
                            {
                                if (MemberDebugEnabled.Enabled)
                                    __DEBUGGING_DATA__.Information("URL: Starts with Error...");

                                crmURL = crmURL.Replace("\r\n", " ");

                                crmURL = crmURL.Replace("\n\r", " ");

                                crmURL = crmURL.Replace("\n", " ");

                                crmURL = crmURL.Replace("\r", " ");

                                if (MemberDebugEnabled.Enabled)
                                    __DEBUGGING_DATA__.Information("URL: Starts with Error...after replace: " + crmURL);

                                if (!noredirect)
                                {
                                    Response.Redirect("./../error.aspx?errnum=0&desc=" + crmURL + "&crmServerUrl=" + _MSCRMSERVERURL, false);
                                    return;
                                }
                                else
                                {
                                    Response.Write(crmURL);
                                }
                            }
                            else
                            {
                                // Möglichkeit per CrmGridList anstatt des SharePoint Explorers zu gehen
                                if (useListComponents)
                                {
                                    if (MemberDebugEnabled.Enabled)
                                        __DEBUGGING_DATA__.Information("__useListComponents__");

                                    // true selects sites mode, so the grid location also gets the
                                    // SPSSitesDocLibName library appended.
                                    crmURL = GetSharePointUrlForSP2013(true, crmURL, mc);
                                }

                                if (MemberDebugEnabled.Enabled)
                                    __DEBUGGING_DATA__.Information("Complete URL: " + crmURL + subFolder);


                                if (!noredirect)
                                {
                                    Response.Redirect(crmURL + subFolder, false);
                                    return;
                                }
                                else
                                {
                                    Response.Write("Finished! " + crmURL + subFolder);
                                }
                            }
                        }
                        else if (spsSaveMethod.ToLower() == "folders" || String.IsNullOrEmpty(spsSaveMethod))
                        {

                            if (MemberDebugEnabled.Enabled)
                                __DEBUGGING_DATA__.Information("URL: " + crmURL);

                            crmURL = Controller.Instance.DirectoryInfo.SPFolderStrukturlink(new Guid(id), typeName, subfolder);

                            // Same error handling as in sites mode: the text is flattened to one
                            // line and sent to the error page, or written out in noredirect mode.
                            if (crmURL.ToLower().StartsWith("error"))
                            {
                                if (MemberDebugEnabled.Enabled)
                                    __DEBUGGING_DATA__.Information("URL: Starts with Error...");

                                crmURL = crmURL.Replace("\r\n", " ");

                                crmURL = crmURL.Replace("\n\r", " ");

                                crmURL = crmURL.Replace("\n", " ");

                                crmURL = crmURL.Replace("\r", " ");

                                if (MemberDebugEnabled.Enabled)
                                    __DEBUGGING_DATA__.Information("URL: Starts with Error...after replace: " + crmURL);

                                if (!noredirect)
                                {
                                    Response.Redirect("./../error.aspx?errnum=0&desc=" + crmURL + "&crmServerUrl=" + _MSCRMSERVERURL, false);
                                    return;
                                }
                                else
                                {
                                    Response.Write(crmURL);
                                }
                            }
                            else
                            {
                                // Möglichkeit per CrmGridList anstatt des SharePoint Explorers zu gehen
                                if (useListComponents)
                                {
                                    if (MemberDebugEnabled.Enabled)
                                        __DEBUGGING_DATA__.Information("__useListComponents__");

                                    // false selects folders mode, so the folder link is used as
                                    // the grid location exactly as returned.
                                    crmURL = GetSharePointUrlForSP2013(false, crmURL, mc);
                                }

                                if (MemberDebugEnabled.Enabled)
                                    __DEBUGGING_DATA__.Information("Complete URL: " + crmURL + subFolder);


                                if (!noredirect)
                                {
                                    Response.Redirect(crmURL + subFolder, false);
                                    return;
                                }
                                else
                                {
                                    Response.Write("Finished! " + crmURL + subFolder);
                                }
                            }

                        }
                    }
                    else
                    {
                        string errorDetail = string.Empty;

                        if (!noredirect)
                        {
                            Response.Redirect("./../error.aspx?errnum=0&desc=Could not connect to MS CRM Server! " + errorDetail + "&crmServerUrl=" + _MSCRMSERVERURL, false);
                            return;
                        }
                        else
                        {
                            Response.Write("Could not connect to MS CRM Server! " + errorDetail);
                        }
                    }
                    if (MemberDebugEnabled.Enabled)
                        __DEBUGGING_DATA__.Information("finished");
                }
                catch (System.Exception exceptionVariable)
                {
                    if (MemberDebugEnabled.Enabled)
                    {
                        __DEBUGGING_DATA__.Error(exceptionVariable);
                        
                        // Walks to the end of the inner-exception chain so that every level is
                        // logged.
                        Exception inner = exceptionVariable.InnerException;
                        while (inner != null)
                        {
                            __DEBUGGING_DATA__.InnerError(inner);
                            inner = inner.InnerException;
                        }

                        

                        __DEBUGGING_DATA__.LastException = exceptionVariable;
                    }
                    // When Rethrow is off, the exception is swallowed, and the response keeps
                    // whatever was already written or redirected.
                    if (DefaultExceptionHandling.Rethrow)
                    {
                        throw exceptionVariable;
                    }
                    else
                    {
                        if (MemberDebugEnabled.Enabled)
                            __DEBUGGING_DATA__.Information("ExceptionHandling returning");
                    }
                }
                finally
                {
                    if (MemberDebugEnabled.Enabled)
                        __DEBUGGING_DATA__.StopMemberDebugging();
                }
            }

            #endregion

        }


        #region CRM2011

        /// <summary>
        /// The CRM server URL from the query string, held per page instance. It is empty until
        /// Page_Load stores crmServerUrl, and every error redirect appends it.
        /// </summary>
        string _MSCRMSERVERURL = "";

        #endregion

        #region CRM2013
        
        /// <summary>
        /// Builds a CRM web resource URL whose fragment carries a SharePoint grid page URL pointing
        /// at inspsurl. The protocol comes from SPShttps, the host from SPSServerName and the
        /// language from the user's CRM culture, falling back to en. On an exception, it returns
        /// null unless DefaultExceptionHandling.Rethrow is set.
        /// </summary>
        [MethodName("GetSharePointUrlForSP2013")]
        private string GetSharePointUrlForSP2013(bool isSharePointSite, string inspsurl, ManagedConnection inmanaged)
        {

            #region Default Exception Handling

            using (DebuggingData __DEBUGGING_DATA__ = new DebuggingData("GetSharePointUrlForSP2013"))
            {

                #region return-values

                string _RETURN_OBJECT_STRING_DESCRIPTION = "";
                string returnValue = null;

                #endregion

                try
                {
                    string webResource = "alvoria_dcp_sp_spgridhostingpage.html";

                    string spsHttp = "http://";

                    #region https

                    // Switches to https only when SPShttps parses as true. A missing, empty or
                    // non-boolean value keeps http.
                    string tempHttps = Controller.Instance.f_GetWebConfigEntry("SPShttps");
                    if (tempHttps != null && tempHttps != string.Empty)
                    {
                        try
                        {
                            if (Convert.ToBoolean(tempHttps))
                                spsHttp = "https://";
                        }
                        catch { }; // content is not bool
                    }
                    #endregion

                    #region language

                    string spLanguage = "en";

                    // The IETF tag, such as de-DE, is passed to the grid page as langId.
                    if (inmanaged.CRMLocalizedUserCultureInfo != null && !string.IsNullOrEmpty(inmanaged.CRMLocalizedUserCultureInfo.IetfLanguageTag))
                    {
                        spLanguage = inmanaged.CRMLocalizedUserCultureInfo.IetfLanguageTag;

                    }
                    else
                    {
                        if (MemberDebugEnabled.Enabled)
                            __DEBUGGING_DATA__.Information("mc.CRMLocalizedUserCultureInfo.IetfLanguageTag is null or empty!!!");
                    }

                    #endregion

                    string spsServerName = Controller.Instance.f_GetWebConfigEntry("SPSServerName");

                    string docLibName = Controller.Instance.f_GetWebConfigEntry("SPSSitesDocLibName");

                    if (MemberDebugEnabled.Enabled)
                    {
                        if (isSharePointSite)
                            __DEBUGGING_DATA__.Information("SPSaveMode: Sites");
                        else
                            __DEBUGGING_DATA__.Information("SPSaveMode: Folders");

                        __DEBUGGING_DATA__.Information("spshttps: " + spsHttp);

                        __DEBUGGING_DATA__.Information("language: " + spLanguage);

                        __DEBUGGING_DATA__.Information("SPSServerName: " + spsServerName);

                        __DEBUGGING_DATA__.Information("SPSSitesDocLibName: " + docLibName);
                    }

                    inspsurl = String.Format("{0}{1}/crmgrid/crmgridpage.aspx?langId%3d{2}&pageSize%3d50&locationUrl%3d{3}", spsHttp, spsServerName, spLanguage, inspsurl);

                    // In sites mode, the library name goes on the end of the string, which is the
                    // end of the locationUrl value, joined by exactly one slash. For example,
                    // …/sites/acc with SPSSitesDocLibName Documents becomes …/sites/acc/Documents.
                    if (isSharePointSite)
                    {
                        if (inspsurl.EndsWith("/"))
                            inspsurl = inspsurl + docLibName;
                        else
                            inspsurl = inspsurl + "/" + docLibName;
                    }

                    if (MemberDebugEnabled.Enabled)
                        __DEBUGGING_DATA__.Information("ListComponentUrl: " + inspsurl);

                    string resultUrl = string.Empty;
                    // the redirect stays on this page's host: a CRM server elsewhere is taken as a path here
                    Uri crmServerUri = new Uri(Request.Url, _MSCRMSERVERURL);
                    string crmServerUrl = crmServerUri.Host == Request.Url.Host ? _MSCRMSERVERURL : crmServerUri.AbsolutePath;
                    if (crmServerUrl.EndsWith("/"))
                        resultUrl = crmServerUrl + "WebResources/" + webResource;
                    else
                        resultUrl = crmServerUrl + "/WebResources/" + webResource;

                    if (MemberDebugEnabled.Enabled)
                        __DEBUGGING_DATA__.Information("WebresourceUrl: " + resultUrl);

                    // Appended raw after #spurl=, so the grid URL travels in the fragment and is
                    // not sent to the CRM server with the request.
                    resultUrl = resultUrl + "#spurl=" + inspsurl;
                    if (MemberDebugEnabled.Enabled)
                        __DEBUGGING_DATA__.Information("wholeURL: " + resultUrl);

                    returnValue = resultUrl;

                    if (MemberDebugEnabled.Enabled)
                    {
                        if (returnValue != null)
                            _RETURN_OBJECT_STRING_DESCRIPTION = "finished with " + returnValue.ToString();
                        else
                            _RETURN_OBJECT_STRING_DESCRIPTION = "finished with returnValue of NULL";
                    }

                    return returnValue;
                }
                catch (System.Exception exceptionVariable)
                {
                    if (MemberDebugEnabled.Enabled)
                    {
                        __DEBUGGING_DATA__.Error(exceptionVariable);

                        Exception inner = exceptionVariable.InnerException;
                        while (inner != null)
                        {
                            __DEBUGGING_DATA__.InnerError(inner);
                            inner = inner.InnerException;
                        }

                        __DEBUGGING_DATA__.LastException = exceptionVariable;
                    }

                    if (DefaultExceptionHandling.Rethrow)
                    {
                        throw exceptionVariable;
                    }
                    else
                    {
                        if (MemberDebugEnabled.Enabled)
                        {
                            if (returnValue != null)
                                _RETURN_OBJECT_STRING_DESCRIPTION = "ExceptionHandling returning defaultValue of " + returnValue.ToString();
                            else
                                _RETURN_OBJECT_STRING_DESCRIPTION = "ExceptionHandling returning defaultValue of null";
                        }

                        return null;
                    }

                }
                finally
                {
                    if (MemberDebugEnabled.Enabled)
                        __DEBUGGING_DATA__.StopMemberDebugging(_RETURN_OBJECT_STRING_DESCRIPTION);
                }
            }

            #endregion

        }

        
        /// <summary>
        /// Removes characters that are unwanted in file and folder names and turns braces into !(
        /// and ). Only the characters listed change. For example, "A/B {x}.doc" becomes "AB
        /// !(x)doc": the slash and dot are removed and the braces are replaced.
        /// </summary>
        public static string GetStringAsFileName(string text)
        {
            string subfolderNamet = text.Replace("+", "");
            subfolderNamet = subfolderNamet.Replace("/", "");

            subfolderNamet = subfolderNamet.Replace("\\", "");

            subfolderNamet = subfolderNamet.Replace("?", "");
            subfolderNamet = subfolderNamet.Replace(":", "");
            subfolderNamet = subfolderNamet.Replace("<", "");

            subfolderNamet = subfolderNamet.Replace(">", "");
            subfolderNamet = subfolderNamet.Replace("*", "");
            subfolderNamet = subfolderNamet.Replace("\"", "");

            subfolderNamet = subfolderNamet.Replace("|", "");
            subfolderNamet = subfolderNamet.Replace("~", "");
            subfolderNamet = subfolderNamet.Replace("#", "");

            subfolderNamet = subfolderNamet.Replace("%", "");
            subfolderNamet = subfolderNamet.Replace("&", "");
            subfolderNamet = subfolderNamet.Replace("{", "!(");

            subfolderNamet = subfolderNamet.Replace("}", ")");
            subfolderNamet = subfolderNamet.Replace(".", "");
            subfolderNamet = subfolderNamet.Replace(",", "");

            return subfolderNamet;
        }


        #endregion

    }
}
