/*
 * A printer subclass adding only a driver-name constant to its base.
 */
using ElreVel.Logging;

namespace ElreVel.PrinterLibrary
{
    public class IP60 : TorlafenPrinter
    {
        public const string IP60DriverName = "Photo Printer 6";

        /// <summary>
        /// Internal, so only this assembly can construct instances.
        /// </summary>
        internal IP60(string printerName) : base(printerName)
        {
        }
    }
}
