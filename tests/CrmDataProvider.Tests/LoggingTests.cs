/*
 * Checks the logging of Debugger, whose settings are static. NewFolder turns debugging on and
 * points DebugFolderLocation at a fresh temp folder; the loggers write debug_*.log files under
 * that folder's "log" subfolder. The tests cover a member scope's lines, the zipping of older logs
 * on the first write, roll-over past a size limit, the static line event, zipping a file not named
 * .log, a UserDebug that survives binary serialization, and a plug-in debugger whose lifetime
 * follows its request object.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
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
            // A GUID in N format gives each test its own empty folder, so the file counts below
            // see only this test's logs.
            string dir = Path.Combine(Path.GetTempPath(), "brimeza-" + Guid.NewGuid().ToString("N"));
            // Both static settings stay set after the test, which is why every test that logs
            // calls this first.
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

            // Single also asserts that the scope wrote exactly one log file.
            string text = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "log"), "debug_*.log").Single());
            // A line is pipe-separated: the level padded to "Information_", the member name given
            // to StartMemberDebugging, then the message.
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

            // Starting the scope is the first write, which zips debug_old.log into debug_old.zip
            // and removes the log.
            IDebugger dbg = Debugger.UserDebugger.StartMemberDebugging("LoggingTests.Roll", null);
            Assert.False(File.Exists(Path.Combine(logDir, "debug_old.log")));
            Assert.True(new FileInfo(Path.Combine(logDir, "debug_old.zip")).Length > 0);

            // 10 * 1024 * 1024 + 10 = 10485770 characters, enough to push the current log past the
            // size at which it rolls over.
            dbg.Information(new string('x', 10 * 1024 * 1024 + 10));
            System.Threading.Thread.Sleep(5);
            dbg.Information("after the rollover");
            string[] logs = Directory.GetFiles(logDir, "debug_*.log");
            Assert.Contains("after the rollover", File.ReadAllText(logs.Single()));
            // Two zips: debug_old.zip and the rolled-over big log, while only the new log remains
            // as .log.
            Assert.Equal(2, Directory.GetFiles(logDir, "debug_*.zip").Length);
        }

        [Fact]
        public void StaticLogRaisesEachLineOnce()
        {
            NewFolder();
            int lines = 0;
            // The handler receives each line by ref; this one only counts calls.
            Debugger.WriteLogLine count = (ref string msg) => lines++;
            Debugger.OnStaticWriteLogLine += count;
            Debugger.StaticDebugger.Information("one");
            Debugger.StaticDebugger.Information("two");
            Debugger.OnStaticWriteLogLine -= count;
            // Two Information calls raise the event exactly twice.
            Assert.Equal(2, lines);
        }

        [Fact]
        public void ZippingALogNotNamedDotLogKeepsTheLog()
        {
            string dir = NewFolder();
            string log = Path.Combine(dir, "trace.txt");
            File.WriteAllText(log, "a line of the log");
            // The zip is written next to the file with .zip in place of .txt, and the original is
            // kept because its name doesn't end in .log.
            Assert.True(ZipFunctions.ZipLogFile(log));
            Assert.Equal("a line of the log", File.ReadAllText(log));
            Assert.True(new FileInfo(Path.Combine(dir, "trace.zip")).Length > 0);
        }

        [Fact]
        public void ADeserializedUserDebugKeepsExceptions()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            // The object must survive a BinaryFormatter round trip, which yields a separate
            // UserDebug.
            formatter.Serialize(stream, Debugger.UserDebuggerWithSpecificLogFile("serialized.log"));
            stream.Position = 0;
            UserDebug copy = (UserDebug)formatter.Deserialize(stream);
            Exception ex = new Exception("failed");
            // After deserialization LastException still stores and returns the same instance.
            copy.LastException = ex;
            Assert.Same(ex, copy.LastException);
        }

        [Fact]
        public void ARequestsDebuggerGoesWithTheRequest()
        {
            // The request and its debugger are made in a non-inlined helper so that no local in
            // this frame keeps them reachable.
            WeakReference debugger = RequestDebugger();
            // Collect, run finalizers, then collect again, so objects released by finalizers are
            // reclaimed too.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // Repeated calls return one debugger per request, yet that lookup doesn't keep the
            // debugger alive once the request is gone.
            Assert.False(debugger.IsAlive);
        }

        /// <summary>
        /// NoInlining keeps the request's only reference inside this frame, which the collection in
        /// the caller depends on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeakReference RequestDebugger()
        {
            DebugDataExtensionBase request = new DebugDataExtensionBase();
            // Two calls with the same request give the same debugger.
            Assert.Same(Debugger.PluginDebuggerNoSandbox(request), Debugger.PluginDebuggerNoSandbox(request));
            return new WeakReference(Debugger.PluginDebuggerNoSandbox(request));
        }
    }
}
