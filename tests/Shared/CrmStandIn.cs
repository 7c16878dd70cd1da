// Test helper: starts the CRM stand-in (stubs/CrmServer) on a free port with a fresh data folder, and
// stops it. A test project links this file (<Compile Include="../Shared/CrmStandIn.cs" />) and
// references stubs/CrmServer/CrmServer.csproj, which puts CrmServer.exe beside the tests.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    public sealed class CrmStandIn : IDisposable
    {
        public readonly int Port;
        public readonly string Organization;
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "crm-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public CrmStandIn(string organizations = "dcp")
        {
            // Idle connections are closed by Dispose, not after an idle time: Mono keeps a timer of that time (100 s) per
            // idle connection, still live when the runner unloads the tests' domain; the domain's timer thread, aborted
            // while it sorts them, then hangs the runner.
            ServicePointManager.MaxServicePointIdleTime = System.Threading.Timeout.Infinite;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Organization = organizations.Split(',')[0];
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CrmServer.exe") + "\" -Port " + Port
                + " -DataFolder \"" + DataFolder + "\" -Organizations " + organizations);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            process = Process.Start(psi);
            // It prints one line once it listens.
            if (process.StandardOutput.ReadLine() == null) throw new InvalidOperationException("The CRM stand-in did not start");
        }

        /// <summary>
        /// The server's address, e.g. http://127.0.0.1:41234
        /// </summary>
        public string Url
        {
            get { return "http://127.0.0.1:" + Port; }
        }

        public void Dispose()
        {
            ServicePointManager.FindServicePoint(new Uri(Url)).CloseConnectionGroup(null);
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
            // Each request's timeout timer, once cancelled, stays in Mono's timer list until the timer thread next
            // wakes, which may be 100 s on: thousands by the end of an assembly, which that thread would still be
            // sorting when the runner unloads the domain (aborted there, it hangs the runner). A short timer wakes it
            // now, and it drops them.
            System.Threading.Tasks.Task.Delay(1).Wait();
        }
    }
}
