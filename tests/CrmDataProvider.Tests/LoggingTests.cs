using System;
using System.IO;
using System.Linq;
using ALVORIA.CrmDataProvider.BrimeZa;
using Xunit;

namespace CrmDataProvider.Tests
{
    /// <summary>
    /// The logging state is process-wide, so these tests run one after the other.
    /// </summary>
    [Collection("Logging")]
    public class LoggingTests
    {
        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "brimeza-" + Guid.NewGuid().ToString("N"));
            Debugger.DebuggingIsActive = true;
            Debugger.DebugFolderLocation = dir;
            return dir;
        }

        [Fact]
        public void ScopeWritesItsLinesToTheLogFolder()
        {
            string dir = NewFolder();
            IDebugger dbg = Debugger.UserDebugger.StartMemberDebugging("LoggingTests.Scope", null);
            dbg.Information("hello from the test");
            dbg.StopMemberDebugging("done");

            string text = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "log"), "debug_*.log").Single());
            Assert.Contains("|Information_|LoggingTests.Scope|hello from the test|", text);
            Assert.Contains("done", text);
        }

        [Fact]
        public void FirstWriteZipsOlderLogsAndBigLogsRollOver()
        {
            string dir = NewFolder();
            string logDir = Path.Combine(dir, "log");
            Directory.CreateDirectory(logDir);
            File.WriteAllText(Path.Combine(logDir, "debug_old.log"), "an older log");

            IDebugger dbg = Debugger.UserDebugger.StartMemberDebugging("LoggingTests.Roll", null);
            Assert.False(File.Exists(Path.Combine(logDir, "debug_old.log")));
            Assert.True(new FileInfo(Path.Combine(logDir, "debug_old.zip")).Length > 0);

            dbg.Information(new string('x', 10 * 1024 * 1024 + 10));
            System.Threading.Thread.Sleep(5);
            dbg.Information("after the rollover");
            string[] logs = Directory.GetFiles(logDir, "debug_*.log");
            Assert.Contains("after the rollover", File.ReadAllText(logs.Single()));
            Assert.Equal(2, Directory.GetFiles(logDir, "debug_*.zip").Length);
        }
    }
}
