// Test helper: what tests need to serve folders with host/aspnet-host.sh (the repository's root, free ports, a
// command run to its end). A test project links this file (<Compile Include="../Shared/AspNetHost.cs" />).
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
    public static class AspNetHost
    {
        /// <summary>
        /// The repository's root, found upwards from the tests' folder.
        /// </summary>
        public static string Repository
        {
            get
            {
                string repository = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(repository, "host", "aspnet-host.sh")))
                {
                    repository = Path.GetDirectoryName(repository.TrimEnd('/'));
                }
                return repository;
            }
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs the command in the folder, the host's state kept in its subfolder state, and expects it to succeed.
        /// </summary>
        public static void Run(string command, string arguments, string workingDirectory)
        {
            ProcessStartInfo psi = new ProcessStartInfo(command, arguments);
            psi.UseShellExecute = false;
            psi.WorkingDirectory = workingDirectory;
            psi.EnvironmentVariables["ASPNET_HOST_STATE"] = Path.Combine(workingDirectory, "state");
            Process p = Process.Start(psi);
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }
    }
}
