// Stand-in for SharePoint's document workspace web service (_vti_bin/Dws.asmx), which cannot be had here: the one
// member the product calls (ALVORIA.CrmDataProvider.DirectoryInfo), making a folder in the stand-in's tree.
using System.IO;
using System.Web.Services;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.SoapServer
{
    [WebService(Namespace = "http://schemas.microsoft.com/sharepoint/soap/dws/")]
    public class Dws : WebService
    {
        /// <summary>
        /// Makes the folder of the URL in its parent folder, which must be there; a folder that is there stays.
        /// Answers "&lt;Result/&gt;", else "&lt;Error&gt;" with what failed.
        /// </summary>
        [WebMethod]
        public string CreateFolder(string url)
        {
            string path = SPControl.GetContextWeb(Context).Resolve(url);
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                return "<Error>The folder " + Path.GetDirectoryName(url) + " does not exist.</Error>";
            }
            Directory.CreateDirectory(path);
            return "<Result/>";
        }
    }
}
