using System;
using System.Diagnostics;
using System.IO;

namespace ElreVel.Logging
{
    /// <summary>
    /// The my trace listener.
    /// </summary>
    public class MyTraceListener : DelimitedListTraceListener
    {
        private readonly object _logLock = new object();

        private readonly string _sLogPath;

        private readonly string _sLogFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="MyTraceListener"/> class.
        /// </summary>
        /// <param name="sLogPath">
        /// The s log path.
        /// </param>
        /// <param name="sFile">
        /// The s file.
        /// </param>
        /// <param name="zipArchive">
        /// The zip archive.
        /// </param>
        public MyTraceListener(string sLogPath, string sFile, bool zipArchive = true)
            : base(sLogPath + sFile)
        {
            this._sLogPath = sLogPath;
            this._sLogFile = sLogPath + sFile;
            this.ZipArchive = zipArchive;
        }

       
        private string LogPath
        {
            get
            {
                return this._sLogPath;
            }
        }

        private string LogFile
        {
            get
            {
                return this._sLogFile;
            }
        }

        private object LogLock
        {
            get
            {
                return this._logLock;
            }
        }

        private bool ZipArchive { get; set; }



        /// <summary>
        /// The write line.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        public override void WriteLine(string message)
        {

            // The lock keeps the size check, the truncation and the write together when several
            // threads log at once.
            lock (this.LogLock)
            {
                var fi = new FileInfo(this.LogFile);

                    // Integer division means the file is truncated only once it reaches 1,025 ×
                    // 1,024 = 1,049,600 bytes. For example, at 1,049,599 bytes Length/1024 is
                    // 1024, which does not pass.
                    if (fi.Exists && (fi.Length / 1024) > 1024) //<----If file size is larger than 1 MB
                    {
                        // The writer is closed first so the file can be reopened with
                        // FileMode.Create. The base listener reopens it on the next write.
                        this.Close();
                        this.ArchiveLogFile(fi);  //<-----Start the file afresh
                    } 


                // Write failures are swallowed, so a log entry can be lost without any error.
                try
                {

                    // The format uses a 12-hour clock with an AM/PM marker, so "tt" is what tells
                    // morning from evening.
                    var sDateTime = DateTime.Now.ToString("yyyy/MM/dd  tt  hh:mm:ss.fff ");
                    base.WriteLine(sDateTime + message);

                }
                catch (Exception)
                {

                }

            }
        }

        /// <summary>
        /// Truncates the current log file to zero length. Returns false when access is denied or an
        /// IO error occurs.
        /// </summary>
        private bool ArchiveLogFile(FileInfo logFile)
        {
                       
                try
                {
                    var newFile = DateTime.Now.ToString().Replace('/', '-').Replace(':', ';');
                    var fName = this.LogPath + newFile;
                    fName += this.ZipArchive ? ".zip" : ".log";

                    //create new file
                    logFile.Open(
                        FileMode.Create, FileAccess.Write, FileShare.ReadWrite)
                        .Close();
                    return true;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                catch (IOException)
                {
                    return false;
                }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Entries from a TraceSource come in here. They get the same size check as WriteLine but
            // skip the timestamp that WriteLine adds, and are stamped with a 24-hour time and no year.
            lock (this.LogLock)
            {
                var fi = new FileInfo(this.LogFile);
                if (fi.Exists && (fi.Length / 1024) > 1024)
                {
                    this.Close();
                    this.ArchiveLogFile(fi);
                }
                base.WriteLine($"{DateTime.Now.ToString("MM/dd HH:mm:ss.fffffff")}; {source};{eventType.ToString()};{id.ToString()}; {message}");
            }

        }

    }
}
