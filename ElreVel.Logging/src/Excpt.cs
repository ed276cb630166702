/*
 * Writes an exception text to the given trace as two error lines, naming the calling method and
 * then the method that called it.
 */
using System.Diagnostics;


namespace ElreVel.Logging
{
    internal static class Excpt
    {

        public static void Log(ITrace trace, string sException, bool fShowDialog)
        {
           
            // Frame 0 is Log itself, so frame 1 is its caller; the next step uses frame 2, one
            // level higher.
            var sBuilder = "EXCEPTION in " + new StackTrace().GetFrame(1).GetMethod().Name + "() -> " + sException;
            trace.LogError(sBuilder);
            var fCall="Previous call: " + new StackTrace().GetFrame(2).GetMethod().Name + "()"; 
            trace.LogError(fCall);

        }
    }
}
