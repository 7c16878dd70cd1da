// Test helper: serves a copy of the SharePoint stand-in (stubs/SharePoint isapi and root) with host/aspnet-host.sh
// on free ports, the UploadFile service's files laid into its ISAPI folder as DraraRix installs them, and stops it.
// A test project links this file (<Compile Include="../Shared/SharePointStandIn.cs" />) and references
// 010_ALVORIA/MOSSUpload.csproj, which puts MOSSUpload.dll beside the tests.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
    public sealed class SharePointStandIn : IDisposable
    {
        /// <summary>
        /// The server's address, e.g. http://127.0.0.1:41234, and the folder tree it serves.
        /// </summary>
        public readonly string Url, Root;
        readonly string repository, dir;

        public SharePointStandIn()
        {
            repository = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repository, "host", "aspnet-host.sh")))
            {
                repository = Path.GetDirectoryName(repository.TrimEnd('/'));
            }
            dir = Path.Combine(Path.GetTempPath(), "mossupload-" + Guid.NewGuid().ToString("N"));
            Root = Path.Combine(dir, "root");
            Directory.CreateDirectory(dir);
            Run("cp", "-a \"" + repository + "/stubs/SharePoint/isapi\" \"" + repository + "/stubs/SharePoint/root\" \"" + repository + "/001_DraraRix/ressources/.\" \"" + dir + "\"");
            Run("mv", "UploadFile.asmx UploadFiledisco.aspx UploadFilewsdl.aspx isapi");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MOSSUpload.dll"), Path.Combine(dir, "isapi", "bin", "MOSSUpload.dll"));
            int http = FreePort(), fastcgi = FreePort();
            Url = "http://127.0.0.1:" + http;
            Run(Path.Combine(repository, "host", "aspnet-host.sh"), "start sharepoint " + http + " " + fastcgi + " /:root,/_vti_bin:isapi");
        }

        public void Dispose()
        {
            Run(Path.Combine(repository, "host", "aspnet-host.sh"), "stop sharepoint");
            Directory.Delete(dir, true);
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void Run(string command, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(command, arguments);
            psi.UseShellExecute = false;
            psi.WorkingDirectory = dir;
            psi.EnvironmentVariables["ASPNET_HOST_STATE"] = Path.Combine(dir, "state");
            Process p = Process.Start(psi);
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }
    }
}
