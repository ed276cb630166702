/*
 * Checks TracerST, MyTraceListener and InjectedTrace against log files in a new temporary folder
 * for each test. Files are read with FileShare.ReadWrite, so reading works while a logger still
 * has the file open.
 */
using System;
using System.IO;
using ElreVel.Logging;
using Xunit;

namespace LX500_StatusMon.Tests
{
    [Collection("Printer")]
    public class LoggingTests
    {
        /// <summary>
        /// Ends in a separator because the tests join folder and file name by plain concatenation.
        /// </summary>
        static string TempFolder()
        {
            return Path.Combine(Path.GetTempPath(), "lx500log" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        }

        static string ReadShared(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(stream).ReadToEnd();
        }

        [Fact]
        public void TracerWritesMessagesErrorsAndExceptionsToTheLogFile()
        {
            string folder = TempFolder();
            Directory.CreateDirectory(folder);
            // 1,049,600 characters is 1 KiB over 1 MiB; the assertion that no "xxx" remains shows
            // the file is emptied before the new lines are written.
            File.WriteAllText(folder + "monitor.log", new string('x', 1049600));
            TracerST.Instance.SetupTraceSource("LoggingTests", folder, "monitor.log");
            TracerST.Instance.LogMsg("status polled");
            TracerST.Instance.LogError("no status");
            TracerST.Instance.LogException(new InvalidOperationException("pipe broken"), false);

            string log = ReadShared(folder + "monitor.log");
            Assert.DoesNotContain("xxx", log);
            Assert.Contains("Information;1; status polled", log);
            Assert.Contains("Error;1; no status", log);
            // The exception line names the calling test method and the message, and a "Previous
            // call" line follows it.
            Assert.Contains("Critical;1; EXCEPTION in TracerWritesMessagesErrorsAndExceptionsToTheLogFile() -> pipe broken", log);
            Assert.Contains("Critical;1; Previous call: ", log);
        }

        [Fact]
        public void ListenerEmptiesAnOversizedFileAndGoesOnWriting()
        {
            string folder = TempFolder();
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "big.log", new string('x', 1049600));
            var listener = new MyTraceListener(folder, "big.log", false);

            listener.WriteLine("after the limit");
            listener.Flush();
            listener.Close();

            string log = File.ReadAllText(folder + "big.log");
            Assert.DoesNotContain("xxx", log);
            Assert.EndsWith("after the limit" + Environment.NewLine, log);
        }

        [Fact]
        public void InjectedTraceCreatesItsFolderAndWritesAppLog()
        {
            string folder = TempFolder();
            // The folder is not created first; InjectedTrace makes it and writes StatusMon.log
            // with the application name ahead of the level.
            var trace = new InjectedTrace(folder, "StatusMon");
            trace.LogMsg("started");

            Assert.True(trace.IsSetup);
            Assert.Contains("; StatusMon;Information;1; started", ReadShared(folder + "StatusMon.log"));
        }
    }
}
