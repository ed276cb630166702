using System;
using System.Text;

namespace ElreVel.PrinterLibrary
{
    /// <summary>
    /// The library's own LX500 command bytes and the status record's extra meanings, kept in one
    /// place. A command is ESC '*' (as LX500PrintHeader's start sequence), a command code, a count
    /// byte and that many payload bytes; multi-byte numbers are big-endian. LX500PrintHeader is
    /// command code 0x12.
    /// </summary>
    internal static class LX500Commands
    {
        public const byte StatusRequest = 0x20;     // no payload; the printer answers with its status record
        public const byte FeedPaper = 0x21;         // no payload; feeds to the next label's TOF
        public const byte AlignPrinthead = 0x22;    // no payload; prints the alignment page
        public const byte CleanPrinthead = 0x23;    // no payload; wipes and spits the cartridge
        public const byte RejectPrint = 0x24;       // no payload; prints the reject mark on the label
        public const byte OffsetPrint = 0x25;       // no payload; prints the offset test label
        public const byte MoveTag = 0x26;           // Int16 signed steps
        public const byte MoveToRFIDRead = 0x27;    // no payload; moves the label to the RFID position
        public const byte LeftEdgeScan = 0x28;      // UInt16 labels between left edge scans (0 = off)
        public const byte FactoryDefaults = 0x29;   // no payload
        public const byte UsbSerialNumber = 0x2A;   // 4 ASCII digits
        public const byte RFIDData = 0x2B;          // ASCII text for the RFID module
        public const byte RFIDQueueData = 0x2C;     // segment byte, then ASCII hex data; encoded when the job prints
        public const byte RFIDOffset = 0x2D;        // Int16 RFID antenna offset in steps
        public const byte SystemPageWrite = 0x2E;   // offset byte, then one or two value bytes
        public const byte RFIDReply = 0x2F;         // no payload; the printer answers with the RFID module's pending reply

        /// <summary>Longest payload one command carries (the count is one byte).</summary>
        public const int MaxPayload = 255;

        // Status record: start and end bytes, and the meanings the record layout leaves open.
        public const byte RecordStart = 0x02;       // <STX>
        public const byte RecordEnd = 0x03;         // <ETX>
        /// <summary>PaperPresentFlag bit 0x08 (unused by the media flags): label at the RFID position.</summary>
        public const byte MediaLabelAtRFID = 0x08;
        /// <summary>ModelNumber of the LX500 with the RFID module (0x03 is the plain LX500).</summary>
        public const byte ModelLX500RFID = 0x04;
        /// <summary>
        /// Filler bytes 0-5: RFID antenna offset, distance and position (Int16 each, big-endian);
        /// FillerSTMicro: the device serial number as ASCII, NUL padded. VersionDate: the firmware
        /// version in its first 8 characters and its date in the last 8.
        /// </summary>
        public const int RFIDOffsetIndex = 0, RFIDDistanceIndex = 2, RFIDPositionIndex = 4;
        public const int VersionLength = 8;
        /// <summary>AlignNeededCart below 0x80 means an alignment is needed.</summary>
        public const byte AlignmentNotNeeded = 0x80;

        public static byte[] Build(byte code, params byte[] payload)
        {
            if (payload.Length > MaxPayload)
                throw new ArgumentException("Command payload too long", nameof(payload));
            byte[] bytes = new byte[4 + payload.Length];
            bytes[0] = 0x1B;
            bytes[1] = 0x2A;
            bytes[2] = code;
            bytes[3] = (byte)payload.Length;
            Array.Copy(payload, 0, bytes, 4, payload.Length);
            return bytes;
        }

        public static byte[] Build(byte code, Int16 value)
        {
            return Build(code, (byte)((value >> 8) & 0xFF), (byte)(value & 0xFF));
        }

        public static byte[] Build(byte code, string text)
        {
            return Build(code, Encoding.ASCII.GetBytes(text));
        }
    }
}
