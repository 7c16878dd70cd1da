using System;
using System.Web;

namespace DocumentsCorePackServer.FileExplorer
{
    /// <summary>
    /// The file-share folder of a record (query typename, id, subfolder), made where it is not yet,
    /// and shown by ShowFX; with noredirect=true (the CRM plug-in) the page answers with the folder
    /// or the error, as SharepointLink does.
    /// </summary>
    public class FileExplorer : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Session["ORGNAME"] = Request.QueryString["orgname"];
            Session["SERVERURL"] = Request.QueryString["crmServerUrl"];

            bool noredirect = "true".Equals(Request.QueryString["noredirect"], StringComparison.OrdinalIgnoreCase);
            string id = Request.QueryString["id"];
            string typeName = Request.QueryString["typeName"];
            string folder = "QueryString missing: typename/id";
            if (id != null && typeName != null)
            {
                folder = Controller.Instance.DirectoryInfo.CreateStandardSubDirectoryForEntity(new Guid(id), typeName, Request.QueryString["subfolder"]);
            }
            bool failed = folder.StartsWith("QueryString") || folder.StartsWith("Error");

            if (noredirect)
            {
                Response.Write(failed ? folder : "Finished! " + folder);
            }
            else if (failed)
            {
                Response.Redirect("./../error.aspx?errnum=0&desc=" + folder + "&crmServerUrl=" + Request.QueryString["crmServerUrl"], false);
            }
            else
            {
                Response.Redirect("ShowFX.aspx?" + Request.QueryString + "&url=" + HttpUtility.UrlEncode(folder), false);
            }
        }
    }
}
