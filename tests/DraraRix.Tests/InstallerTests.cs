/*
 * Drives the DraraRix.exe installer end to end under mono and presses Return on each of its
 * message boxes through xdotool, collecting the distinct window titles it sees. MONO_REGISTRY_PATH
 * sends the registry to a temporary folder, so one test can seed the SharePoint assembly folder
 * key and the other can leave it out. The first test depends on call order: the first run installs
 * the four files, and a second run against the same registry and folder finds them and removes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DraraRix.Tests
{
    /// <summary>
    /// Runs DraraRix.exe as its users do (under Xvfb, MONO_IOMAP=all) and answers each of its message boxes with
    /// Return (Yes, OK) through xdotool.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// These paths are relative to the ISAPI folder. The DLL sits under bin, which is why the
        /// test creates that folder and its BIN link.
        /// </summary>
        static readonly string[] Files = { "UploadFile.asmx", "UploadFiledisco.aspx", "UploadFilewsdl.aspx", Path.Combine("bin", "MOSSUpload.dll") };

        /// <summary>
        /// Runs a command to completion and returns its trimmed standard output. The output is read
        /// before WaitForExit so that a full pipe cannot stall the child process.
        /// </summary>
        static string Run(string command, string arguments)
        {
            ProcessStartInfo psi = new ProcessStartInfo(command, arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            Process p = Process.Start(psi);
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output.Trim();
        }

        /// <summary>Runs the installer with the registry in registryDir and returns the titles of the boxes it showed.</summary>
        static List<string> RunInstaller(string registryDir)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DraraRix.exe") + "\"");
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryDir;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process installer = Process.Start(psi);
            List<string> titles = new List<string>();
            // Polls every 200 ms for at most 300 rounds, about one minute, and stops as soon as
            // the installer exits.
            for (int i = 0; i < 300 && !installer.WaitForExit(200); i++)
            {
                // The anchored pattern matches only the four expected box titles, so no other
                // window of the process is answered.
                string window = Run("xdotool", "search --pid " + installer.Id + " --onlyvisible --name \"^(Uninstall\\?|WebService Install|WebService Installer|ERROR)$\"");
                if (window.Length > 0)
                {
                    string title = Run("xdotool", "getwindowname " + window);
                    // The same box can be found again on the next poll, before Return has closed
                    // it. Only a change of title is recorded, so two boxes in a row with the same
                    // title would appear once.
                    if (titles.Count == 0 || titles[titles.Count - 1] != title)
                    {
                        titles.Add(title);
                    }
                    Run("xdotool", "windowfocus --sync " + window + " key Return");
                }
            }
            // This point is reached after the loop, so a still-running installer means all 300
            // rounds passed.
            Assert.True(installer.HasExited, "DraraRix did not end");
            return titles;
        }

        [Fact]
        public void InstallsTheServiceAndUninstallsItOnTheNextRun()
        {
            string dir = Path.Combine(Path.GetTempPath(), "drararix-" + Guid.NewGuid().ToString("N"));
            string isapi = Path.Combine(dir, "isapi");
            Directory.CreateDirectory(Path.Combine(isapi, "bin"));
            // Install writes to BIN, uninstall deletes from bin: on Linux the ISAPI folder links one to the other.
            Run("ln", "-s bin \"" + Path.Combine(isapi, "BIN") + "\"");
            // The key path is spelled out as folders under the registry folder. Its values.xml
            // gives the installer the ISAPI folder as the key's value.
            string key = Path.Combine(dir, "registry", "LocalMachine", "software", "microsoft", ".netframework", "assemblyfolders", "sharepoint");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"\" type=\"string\">" + isapi + "</value></values>");

            Assert.Equal(new[] { "WebService Installer", "WebService Install" }, RunInstaller(Path.Combine(dir, "registry")));
            foreach (string file in Files)
            {
                Assert.True(File.Exists(Path.Combine(isapi, file)), file);
            }
            // The installed asmx must name the MOSSUpload.UploadFile class in the MOSSUpload
            // assembly.
            Assert.Contains("MOSSUpload.UploadFile, MOSSUpload", File.ReadAllText(Path.Combine(isapi, "UploadFile.asmx")));
            // Reads only the assembly name, which shows the copied DLL is a loadable assembly.
            Assert.Equal("MOSSUpload", System.Reflection.AssemblyName.GetAssemblyName(Path.Combine(isapi, "bin", "MOSSUpload.dll")).Name);

            // The second run uses the same registry and folder, so the installer asks to uninstall
            // instead of installing.
            Assert.Equal(new[] { "Uninstall?", "WebService Install" }, RunInstaller(Path.Combine(dir, "registry")));
            foreach (string file in Files)
            {
                Assert.False(File.Exists(Path.Combine(isapi, file)), file);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WithoutTheSharePointKeyItShowsItsError()
        {
            string dir = Path.Combine(Path.GetTempPath(), "drararix-" + Guid.NewGuid().ToString("N"));
            // With no key under the given folder, the ERROR box is the only box shown.
            Assert.Equal(new[] { "ERROR" }, RunInstaller(dir));
            Directory.Delete(dir, true);
        }
    }
}
