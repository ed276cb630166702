/*
 * Extends the LX500 contract with members for RFID offset, moving to the read position, and RFID
 * commands.
 */
using System;
namespace ElreVel.PrinterLibrary
{
    public interface IRX500Printer : ILX500Printer
    {
        bool SetRFIDOffset(Int16 value);
        bool MoveToRFIDRead();
        void SendRFIDToPrinterQueue(string sData, byte bSegment);
        /// <summary>
        /// responseData is passed by ref so data can come back along with the bool result.
        /// </summary>
        bool RFIDCmd(string cmd, string statusMarker, ref string responseData, uint retries, int retryInterval);
        string ReadRFIDData(string statusMarker, uint retries, int retryInterval);
        bool SendRFIDData(string sData);
    }

}
