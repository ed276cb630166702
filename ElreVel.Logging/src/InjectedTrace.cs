/*
 * Sends log messages to a file through a TraceSource with one MyTraceListener attached. The
 * constructor calls SetupTraceSource, which builds the source at Verbose level, creates the log
 * folder if it is missing and sets IsSetup. Each Log method then raises an event and flushes it to
 * the file at once.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ElreVel.Logging
{
  
    public class InjectedTrace : ITrace
    {

        private TraceSource _trace;

        public InjectedTrace(string traceLocation,string appName)
        {
            // Path and file are joined without a separator, so traceLocation needs a trailing one:
            // "C:\logs\" with app name Sales gives C:\logs\Sales.log.
            SetupTraceSource(appName, traceLocation, $"{appName}.log");

        }

        public bool IsSetup { get; private set; }
        
        public void SetupTraceSource(string sTraceIn, string sPathIn, string sFileIn)
        {
                         
            _trace = new TraceSource(sTraceIn);
            // Verbose lets the Information, Error and Critical events used below all reach the
            // listener.
            _trace.Switch = new SourceSwitch("mySwitch") { Level = SourceLevels.Verbose };

            // Set up the path info
            var myListener = new MyTraceListener(sPathIn, sFileIn, true);

            // see if the directory exists - if not create it
            if (sPathIn != null && sFileIn != null)
            {
                // For "C:\logs\" plus "Sales.log" this gives "C:\logs".
                var d = Path.GetDirectoryName(sPathIn + sFileIn);
                if (d != null)
                {
                    var dir = new DirectoryInfo(d);
                    if (!dir.Exists)
                    {
                        Directory.CreateDirectory(sPathIn);
                    }
                }
            }

            _trace.Listeners.Add(myListener);

            IsSetup = true;
        }

        public void LogException(Exception ex, bool fShowDialog)
        {
            if (_trace != null)
            {
                // Frame 1 is the method that called LogException; frame 2 is that method's caller.
                var sBuilder = string.Format("EXCEPTION in {0}() -> {1}", new StackTrace().GetFrame(1).GetMethod().Name,ex.Message);
                _trace.TraceEvent(TraceEventType.Critical, 1 ,sBuilder);
                var fCall= "Previous call: " + new StackTrace().GetFrame(2).GetMethod().Name + "()";
                _trace.TraceEvent(TraceEventType.Critical, 1, fCall);
                _trace.Flush();
            }
        }

        public void LogMsg(string sMsg)
        {
            _trace.TraceEvent(TraceEventType.Information, 1, sMsg);
            _trace.Flush();
        }


        public void LogInfo(string sMsg)
        {
            _trace.TraceEvent(TraceEventType.Information, 1, sMsg);
            _trace.Flush();
        }

        public void LogError(string sMsg)
        {
            _trace.TraceEvent(TraceEventType.Error, 1, sMsg);
            _trace.Flush();
        }
    }
}
