/*
 * Stores bootstrap query values (org name, server URL, controller type name, accessor and result
 * property names) in session during Page_Load, and Render then prefixes the page's root-relative
 * alvoria_ web resource paths with the server URL. GetRedirectUrl builds the address to return to,
 * and ParseDeviceName, a static page method called in a later request of the same session, reads
 * the stored names back to write a device name into a controller property.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using System.Text;
using System.IO;
using System.Reflection;
using System.Web.Compilation;
using ___codefort;

public class PerDeviceBootStrap : System.Web.UI.Page
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected System.Web.UI.ScriptManager ScriptManager1;
    /// <summary>
    /// Set in Page_Load, which the page lifecycle runs before Render reads it as the prefix for web
    /// resource paths.
    /// </summary>
    private string serverUrl;
    [ALVORIA.CrmDataProvider.BrimeZa.MethodName("PerDeviceBootStrap.Render")]
    protected override void Render(HtmlTextWriter writer)
    {
        // debug stays null unless __n18dd7926f4ec98933fb7efb0 returns true, and every log call
        // checks both, so no logging happens without a started member debug.
        __n534fb88963f832f3282eb4c5 debug = null;
        if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0())
        {
            debug = __n78f6b603b4e1acf29ab25904.__ncca449496087084f8b87bc16().StartMemberDebugging("UploadFile.Render");
        }

        try
        {

            // The page is rendered into a buffer instead of the response so its markup can be
            // rewritten before anything is sent.
            StringBuilder sb = new StringBuilder();
            StringWriter stringWriter = new StringWriter(sb);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

            base.Render(htmlWriter);
            string html = sb.ToString();

            if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
            {
                debug.Information("***********render before replace: " + html);
            }

            string encodedServerUrl = HttpUtility.HtmlEncode(serverUrl);
            // For a serverUrl of S, '/WebResources/alvoria_a.js' becomes
            // 'S/WebResources/alvoria_a.js'; the second Replace covers the same path written with
            // &#47; entities for its slashes.
            html = html.Replace("/WebResources/alvoria_", encodedServerUrl + "/WebResources/alvoria_");
            html = html.Replace("&#47;WebResources&#47;alvoria_", encodedServerUrl + "&#47;WebResources&#47;alvoria_");

            if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
            {
                debug.Information("***********render after replace: " + html);
            }

            writer.Write(html);

            if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
            {
                debug.Information("finished");
            }
        }
        catch (Exception ex)
        {

            if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
            {
                debug.Error(ex);
                for (Exception innerEx = ex.InnerException; innerEx != null; innerEx = innerEx.InnerException)
                    debug.InnerError(innerEx);
                debug.LastException = ex;
            }

            // The exception propagates only when __n7cfb134ca6b95344282fea8e returns true;
            // otherwise Render returns, and nothing is written if the failure came before
            // writer.Write.
            if (__n78f6b603b4e1acf29ab25904.__n7cfb134ca6b95344282fea8e())
                throw;

            if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
            {
                debug.Information("ExceptionHandling returning");
            }
        }
        finally
        {
            if (__n78f6b603b4e1acf29ab25904.__n18dd7926f4ec98933fb7efb0() && debug != null)
            {
                debug.StopMemberDebugging();
            }

        }    
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            Session["ORGNAME"] = Request.QueryString["orgname"];
            Session["SERVERURL"] = Request.QueryString["crmServerUrl"];
        }
        catch (Exception)
        {
        }
        Session["ORGNAME"] = Request.QueryString["orgname"];
        // ParseDeviceName reads these three values back later; if any is missing there, its
        // ToString throws and that call does nothing.
        Session["controllerName"] = System.Web.HttpContext.Current.Request.QueryString["controllerName"];
        Session["instanceAccessor"] = System.Web.HttpContext.Current.Request.QueryString["instanceAccessor"];
        Session["propertyClientIDResult"] = System.Web.HttpContext.Current.Request.QueryString["propertyClientIDResult"];
        this.serverUrl = Request.QueryString["crmServerUrl"];   

        this.Page.DataBind();
    }
    /// <summary>
    /// Builds the return address from the absolute request URL by swapping this page's path for the
    /// redirectUrl query value, and encodes it for a JavaScript string literal.
    /// </summary>
    protected string GetRedirectUrl()
    {
        string redirectUrl = Request.QueryString["redirectUrl"];
        string url = Request.Url.ToString();
        url = url.Replace("/BootStrap/PerDeviceBootStrap.aspx", redirectUrl);
        // remove bootStrapStart and bootStrapEnd with contain info (do not propagate on return)
        try
        {
            // get token
            int iPosStart = url.IndexOf("bootStrapStart");
            int iPosEnd = url.IndexOf("bootStrapEnd");
            // Cuts the bootStrapStart…bootStrapEnd span: 'h/x.aspx?bootStrapStartabcbootStrapEnd'
            // becomes 'h/x.aspx?', the dangling '?' is dropped, and the separator step below
            // restores it, giving 'h/x.aspx?bootStrap=ok'.
            if (iPosStart < iPosEnd && iPosStart != 0 && iPosEnd != 0)
            {
                string urlFixed = url.Substring(0, iPosStart);
                urlFixed = urlFixed + url.Substring(iPosEnd + "bootStrapEnd".Length);
                url = urlFixed.Trim();
                if (url.EndsWith("?"))
                {
                    url = url.Substring(0, url.Length - 1);
                }
            }
            if (url.IndexOf("?") == -1)
            {
                url += "?";
            }
            else
            {
                url += "&";
            }
        }
        catch 
        {
        }

        url += "bootStrap=ok";

        // Single quotes are stripped before encoding so the value can sit in a quoted script
        // literal.
        return HttpUtility.JavaScriptStringEncode(url.Replace("'", ""));
    }

    /// <summary>
    /// Any failure, including a missing session value or an unknown property, ends in the empty
    /// catch with nothing reported to the caller.
    /// </summary>
    [WebMethod]
    public static void ParseDeviceName(string inDeviceName)
    {
        try
        {
            string controllerName = HttpContext.Current.Session["controllerName"].ToString();
            string instanceAccessor = HttpContext.Current.Session["instanceAccessor"].ToString();
            string propertyClientIDResult = HttpContext.Current.Session["propertyClientIDResult"].ToString();

            // The name is tried with Type.GetType and then among types known to the ASP.NET build
            // manager; found by neither, objType stays null and fails the check below.
            Type objType = Type.GetType(controllerName);
            if (objType == null)
            {
                objType = System.Web.Compilation.BuildManager.GetType(controllerName, false);
            }
            // the device name goes only to the controller of this web app, whose pages send the user here
            if (objType == typeof(DocumentsCorePackServer.Controller))
            {
                    // instanceAccessor must name a public static property whose getter yields the
                    // controller instance; propertyClientIDResult names the instance property that
                    // receives inDeviceName.
                    PropertyInfo prop = objType.GetProperty(instanceAccessor, BindingFlags.Public | BindingFlags.Static);
                    if (prop != null)
                    {
                        MethodInfo get = prop.GetGetMethod();
                        if (get != null)
                        {
                            Object instanceController = get
                                                            .Invoke(null, null);
                            if (instanceController != null)
                            {
                                PropertyInfo propClient = objType.GetProperty(propertyClientIDResult);
                                propClient.SetValue(instanceController, inDeviceName, null);
                            }
                        }
                    }
            }
        }
        catch
        {
        }

    }
}
