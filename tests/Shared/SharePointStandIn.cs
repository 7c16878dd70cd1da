// Test helper: serves a copy of the SharePoint stand-in (stubs/SharePoint isapi and root) with host/aspnet-host.sh
// on free ports, the UploadFile service's files laid into its ISAPI folder as DraraRix installs them, and stops it.
// A test project links this file and ../Shared/AspNetHost.cs, and references MOSSUpload/MOSSUpload.csproj, which
// puts MOSSUpload.dll beside the tests.
using System;
using System.IO;

namespace Tests
{
    public sealed class SharePointStandIn : IDisposable
    {
        /// <summary>
        /// The server's address, e.g. http://127.0.0.1:41234, and the folder tree it serves.
        /// </summary>
        public readonly string Url, Root;
        readonly string repository = AspNetHost.Repository, dir;

        public SharePointStandIn()
        {
            // idle connections closed by Dispose, not by a timer, as CrmStandIn's
            System.Net.ServicePointManager.MaxServicePointIdleTime = System.Threading.Timeout.Infinite;
            dir = Path.Combine(Path.GetTempPath(), "mossupload-" + Guid.NewGuid().ToString("N"));
            Root = Path.Combine(dir, "root");
            Directory.CreateDirectory(dir);
            AspNetHost.Run("cp", "-a \"" + repository + "/stubs/SharePoint/isapi\" \"" + repository + "/stubs/SharePoint/root\" \"" + repository + "/DraraRix/ressources/.\" \"" + dir + "\"", dir);
            AspNetHost.Run("mv", "UploadFile.asmx UploadFiledisco.aspx UploadFilewsdl.aspx isapi", dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MOSSUpload.dll"), Path.Combine(dir, "isapi", "bin", "MOSSUpload.dll"));
            int http = AspNetHost.FreePort(), fastcgi = AspNetHost.FreePort();
            Url = "http://127.0.0.1:" + http;
            AspNetHost.Run(Path.Combine(repository, "host", "aspnet-host.sh"), "start sharepoint " + http + " " + fastcgi + " /:root,/_vti_bin:isapi", dir);
        }

        public void Dispose()
        {
            System.Net.ServicePointManager.FindServicePoint(new Uri(Url)).CloseConnectionGroup(null);
            AspNetHost.Run(Path.Combine(repository, "host", "aspnet-host.sh"), "stop sharepoint", dir);
            Directory.Delete(dir, true);
            // the cancelled timeout timers of its requests dropped now, as CrmStandIn's
            System.Threading.Tasks.Task.Delay(1).Wait();
        }
    }
}
