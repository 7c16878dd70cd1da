/*
 * Runs the built launcher under mono as a separate process and checks it from outside. One test
 * has it start a shell script that records each argument it gets and exits with 7, then checks the
 * exit code, the recorded arguments and the newest log. The other checks that running with no
 * arguments fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace x64Launcher.Tests
{
    public class LauncherTests
    {
        static Process Launch(string arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x64Launcher.exe");
            // The launcher path is quoted so spaces in the base directory survive, while the
            // arguments are appended unchanged.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            psi.UseShellExecute = false;
            // Standard error is redirected so the no-argument test can read the exception text.
            psi.RedirectStandardError = true;
            Process p = Process.Start(psi);
            p.WaitForExit();
            return p;
        }

        [Fact]
        public void StartsTheChildWithItsArgumentsAndReturnsItsExitCode()
        {
            string dir = Path.Combine(Path.GetTempPath(), "x64l-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string script = Path.Combine(dir, "child.sh");
            // Each argument is bracketed on its own line, so a kept backslash or a split argument
            // shows in args.txt.
            File.WriteAllText(script, "#!/bin/sh\nfor a in \"$@\"; do echo \"[$a]\" >> \"" + dir + "/args.txt\"; done\nexit 7\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();

            // The inner quotes reach the launcher as part of the argument, as on a Windows command line.
            // A quoted folder keeps its trailing backslash.
            Process p = Launch("\"" + script + "\" \"\\\"two words\\\"\" \"my dir\\\\\" -q");

            Assert.Equal(7, p.ExitCode);
            Assert.Equal(new[] { "[two words]", "[my dir\\]", "[-q]" }, File.ReadAllLines(Path.Combine(dir, "args.txt")));
            string logDir = Path.Combine(Path.GetTempPath(), "logvendor.example", "log");
            // Earlier runs can leave other logs, so the loop keeps the most recently written one.
            FileInfo log = new DirectoryInfo(logDir).GetFiles("install_static_launcher_*.log")[0];
            foreach (FileInfo f in new DirectoryInfo(logDir).GetFiles("install_static_launcher_*.log"))
            {
                if (f.LastWriteTimeUtc > log.LastWriteTimeUtc) log = f;
            }
            Assert.Contains("own Exitcode : 7", File.ReadAllText(log.FullName));
        }

        [Fact]
        public void WithoutArgumentsItThrows()
        {
            Process p = Launch("");
            Assert.NotEqual(0, p.ExitCode);
            Assert.Contains("IndexOutOfRangeException", p.StandardError.ReadToEnd());
        }
    }
}
