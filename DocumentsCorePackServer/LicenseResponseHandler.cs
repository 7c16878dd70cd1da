using System.Web;
using System.Web.SessionState;
using ALVORIA.CrmDataProvider.Licensing;

namespace DocumentsCorePackServer
{
    /// <summary>
    /// Answers *.licresp (web.config), where a page sends the user when its licence check refuses:
    /// shows the licence result the page kept in Session["lrat"].
    /// </summary>
    public class LicenseResponseHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            LicenseResult result = context.Session["lrat"] as LicenseResult;
            context.Response.ContentType = "text/html";
            context.Response.Write("<html><head><title>License</title></head><body>");
            if (result == null)
            {
                context.Response.Write("<p>No license result.</p>");
            }
            else
            {
                context.Response.Write("<h3>" + HttpUtility.HtmlEncode(result.ProductName) + ": " + result.LicenseState + "</h3>");
                context.Response.Write("<p>" + HttpUtility.HtmlEncode(result.LicenseMessage) + "</p>");
                context.Response.Write("<p>User access: " + result.UserAccessState + "</p>");
            }
            context.Response.Write("</body></html>");
        }
    }
}
