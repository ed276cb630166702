using System;
using System.Diagnostics;
using System.IO;

namespace ElreVel.Logging
{
    public class TracerST : ITrace
    {
        /// <summary>
        /// Created eagerly. The one instance stays unusable until SetupTraceSource is called.
        /// </summary>
        private static readonly TracerST MyInstance = new TracerST(); 

        private TraceSource _trace;

        private TracerST()
        {
        }

        public bool IsSetup { get; private set; }

        public void SetupTraceSource(string sTraceIn, string sPathIn, string sFileIn)
        {
                        
            // Calling this again replaces the source. The earlier source and its listener are not
            // closed here.
            _trace = new TraceSource(sTraceIn);

            //set Level of tracing 
            _trace.Switch = new SourceSwitch("mySwitch")
            {
                Level = SourceLevels.Verbose
            }; 

            // Set up the path info
            var myListener = new MyTraceListener(sPathIn, sFileIn, true);
             
            // see if the directory exists - if not create it
            if (sPathIn != null && sFileIn != null)
            {
                string d = null;
                
                // If GetDirectoryName throws, for example on invalid path characters, d stays null
                // and no folder is created.
                try
                {
                    d = Path.GetDirectoryName(sPathIn + sFileIn);
                }
                catch(Exception )
                {
                }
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

        // just a single shared instance of this
        public static TracerST Instance
        {
            get { return MyInstance; }

        } 

        /// <summary>
        /// The log msg.
        /// </summary>
        /// <param name="sMsg">
        /// The s msg.
        /// </param>
        public void LogMsg(string sMsg)
        {
            // Calls made before setup are dropped silently rather than throwing.
            if (_trace != null)
            {
                _trace.TraceEvent(TraceEventType.Information, 1, sMsg);
                _trace.Flush();
            }
        }

        /// <summary>
        /// The log info 
        /// </summary>
        /// <param name="sMsg"></param>
        public void LogInfo(string sMsg)
        {
            if (_trace != null)
            {
                _trace.TraceEvent(TraceEventType.Information, 1, sMsg);
                _trace.Flush();
            }
        }

        /// <summary>
        /// The log error.
        /// </summary>
        /// <param name="sMsg">
        /// The s msg.
        /// </param>
        public void LogError(string sMsg)
        {

            if (_trace != null)
            {
                _trace.TraceEvent(TraceEventType.Error, 1, sMsg);
                _trace.Flush();
            }
        }

        /// <summary>
        /// The log exception.
        /// </summary>
        /// <param name="ex">
        /// The ex.
        /// </param>
        /// <param name="fShowDialog">
        /// The f show dialog.
        /// </param>
        public void LogException(Exception ex, bool fShowDialog)
        {
            if (_trace != null)
            {
                // Frame 1 is the caller of LogException, and frame 2 is that caller's caller. Both
                // are logged as Critical entries.
                var sBuilder = $"EXCEPTION in {new StackTrace().GetFrame(1).GetMethod().Name}() -> {ex.Message}";
                _trace.TraceEvent(TraceEventType.Critical, 1 ,sBuilder);
                var fCall= $"Previous call: {new StackTrace().GetFrame(2).GetMethod().Name}()";
                _trace.TraceEvent(TraceEventType.Critical, 1, fCall);
                _trace.Flush();
            }

        }
    }
}
