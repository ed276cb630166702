using System;

namespace ElreVel.Logging
{
    /// <summary>
    /// Implementations write through a TraceSource to a file listener. SetupTraceSource must run
    /// before logging.
    /// </summary>
    public interface ITrace
    {
    
        // LogError/Info/Exception only write to the file it won't attempt to write to console.
        
        bool IsSetup { get; }

        void LogMsg(string message);

        void LogInfo(string message);

        /// <summary>
        /// sPathIn and sFileIn are joined directly, so a path needs its trailing separator.
        /// </summary>
        void LogError(string message);

        void LogException(Exception ex, bool showDialog);

        /// <summary>
        /// The set trace target.
        /// </summary>
        /// <param name="sTraceIn">
        /// The s trace in.
        /// </param>
        /// <param name="sPathIn">
        /// The s path in.
        /// </param>
        /// <param name="sFileIn">
        /// The s file in.
        /// </param>
        void SetupTraceSource(string sTraceIn, string sPathIn, string sFileIn);
    }
}
