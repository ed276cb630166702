/*
 * Decodes the LX500 status record held in _status into properties, and sends the library's LX500
 * commands built by LX500Commands.Build. Settings go through SendAndRefresh or SetSystemPageValue.
 * Maintenance and paper moves send a command, then poll the status until the printer and cartridge
 * stop being busy, and finally check the fresh error flags. OnStatusRead follows the cartridge
 * change count across status records to tell whether a cartridge was changed after low ink was
 * reported. RFID text is sent as a command and its reply is read back by repeated reply requests.
 * Queued RFID writes instead go to the spooler as raw jobs.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace ElreVel.PrinterLibrary
{
    /// <summary>
    /// The LX500 label printer with its RFID module: the status record decoded, the settings, the
    /// maintenance commands, the waits and the RFID commands.
    /// </summary>
    public class LX500Printer : TorlafenPrinter, IRX500Printer
    {
        /// <summary>Status poll interval of the waits, in milliseconds.</summary>
        private const int PollMilliseconds = 100;
        /// <summary>Longest a paper move or maintenance command may keep the printer busy.</summary>
        private const int CommandTimeoutSeconds = 60;
        /// <summary>
        /// Read size passed to WindowsPrinterBridge.SendAndRead on each RFID reply attempt in
        /// ReadRFIDData.
        /// </summary>
        private const int MaxRFIDReply = 4096;
        /// <summary>
        /// The name starts with LibraryDocName, so PrintHelper.GetNumberOfPrintJobs counts queued
        /// RFID writes as library jobs, not user jobs.
        /// </summary>
        private const string RFIDQueueDocName = PrintHelper.LibraryDocName + " RFID";

        /// <summary>
        /// Held only in this object and set by SetSuppressAlignmentNeeded; while true it hides
        /// AlignmentNeeded from IsAlignmentNeeded, ShowErrorWithPriority and AlignPrinter's result.
        /// </summary>
        private bool _suppressAlignmentNeeded;
        /// <summary>
        /// Set when a status record shows low ink; cleared when the cartridge change count moves.
        /// </summary>
        private bool _inkLowSeen;
        private bool _postLowInkChange;
        /// <summary>
        /// -1 means no record has been seen yet, so the first record only stores its count and is
        /// not taken as a cartridge change.
        /// </summary>
        private int _lastCartridgeChanges = -1;

        public LX500Printer(string printerName) : base(printerName)
        {
        }

        /// <summary>
        /// Relies on the declaration order of LX500Error: every value declared between
        /// AlignmentNeeded and WriteAddressError counts as an RFID error.
        /// </summary>
        public static bool IsRFIDError(LX500Error error)
        {
            return error >= LX500Error.AlignmentNeeded && error <= LX500Error.WriteAddressError;
        }

        protected override void OnStatusRead()
        {
            if (InkLowError)
                _inkLowSeen = true;
            // Example: the count is 5, low ink is reported, then the count reads 6, so
            // _postLowInkChange becomes true. A later change with no low ink seen in between sets
            // it back to false.
            if (_lastCartridgeChanges >= 0 && _status.CartridgeChanges != _lastCartridgeChanges)
            {
                _postLowInkChange = _inkLowSeen;
                _inkLowSeen = false;
            }
            _lastCartridgeChanges = _status.CartridgeChanges;
        }

        #region Status values

        /// <summary>
        /// The serial number field is NUL padded, so NULs and spaces are trimmed from both ends.
        /// </summary>
        public string DeviceSerialNumber { get { return Encoding.ASCII.GetString(_status.FillerSTMicro).Trim('\0', ' '); } }
        public UInt32 TotalPageCount { get { return _status.TotalPrints; } }
        public bool HasRFID { get { return _status.ModelNumber == LX500Commands.ModelLX500RFID; } }
        /// <summary>The record holds the idle time in half seconds.</summary>
        public int SecondsBetweenSpits { get { return _status.PenIdleTime / 2; } }
        public int LabelsBetweenWipes { get { return _status.NumLabelsPerWipe; } }
        public bool PaperIsIn { get { return (_status.PaperPresentFlag & MediaStatus_LX610.PaperIn) != 0; } }
        public bool PaperIsAtTOF { get { return (_status.PaperPresentFlag & MediaStatus_LX610.PaperAtTOF) != 0; } }
        public bool PaperIsAtPresent { get { return (_status.PaperPresentFlag & MediaStatus_LX610.PaperPresented) != 0; } }
        /// <summary>
        /// Bit 0x08 is left unused by the media flags; the cast to byte lets it be tested against
        /// the library's own constant.
        /// </summary>
        public bool PaperIsAtRFID { get { return ((byte)_status.PaperPresentFlag & LX500Commands.MediaLabelAtRFID) != 0; } }
        /// <summary>
        /// The three RFID values are read as big-endian Int16 from Filler bytes 0-1, 2-3 and 4-5.
        /// </summary>
        public Int16 RFIDAntennaOffset { get { return FillerInt16(LX500Commands.RFIDOffsetIndex); } }
        public Int16 RFIDAntennaDistance { get { return FillerInt16(LX500Commands.RFIDDistanceIndex); } }
        public Int16 RFIDAntennaPosition { get { return FillerInt16(LX500Commands.RFIDPositionIndex); } }

        public CartridgeStatus CartridgeStatus { get { return _status.CartridgeStatus; } }
        /// <summary>
        /// An Unknown cartridge counts as not installed, so ShowErrorWithPriority reports
        /// NoCartridge for it.
        /// </summary>
        public bool IsCartridgeInstalled { get { return CartridgeInstalled != CartridgeType.None && CartridgeInstalled != CartridgeType.Unknown; } }
        public bool IsCartridgeLotus { get { return CartridgeInstalled == CartridgeType.Lotus; } }
        public bool IsCartridgeDXL { get { return CartridgeInstalled == CartridgeType.DXL; } }
        public bool IsCartridgePigmentDXL { get { return CartridgeInstalled == CartridgeType.PigmentDXL; } }
        public bool IsCartridgeRushmore { get { return CartridgeInstalled == CartridgeType.Rushmore; } }
        /// <summary>True when the cartridge was changed after the printer reported low ink.</summary>
        public bool IsPostLowInkCartridgeChange { get { return _postLowInkChange; } }
        /// <summary>
        /// Example: AlignNeededCart 0x7F means an alignment is needed; 0x80 and above mean it is
        /// not.
        /// </summary>
        public bool IsAlignmentNeeded { get { return !_suppressAlignmentNeeded && _status.AlignNeededCart < LX500Commands.AlignmentNotNeeded; } }

        public bool IsPrinterGoingToReset { get { return PrinterStatus == SystemStatus.PowerUpCycle; } }
        public TOFSensorTypeSelect TOFSensorMode { get { return _status.TOFSensorMode; } }
        public PresentMode PresentMode { get { return _status.PresMode; } }
        public SByte UserTOFOffset { get { return _status.TOFOffset; } }
        public SByte UserHorzOffset { get { return _status.HorzOffset; } }
        public SByte UserPresentOffset { get { return _status.PresentOffset; } }
        public SByte UserCutterOffset { get { return _status.CutterOffset; } }
        public bool IsCutterModel { get { return (_status.SystemMode & SystemModeFlags_LX610.CutterSystem) != 0; } }
        public Byte PresentCount { get { return _status.PresentCount; } }
        /// <summary>Kept by the library (SystemModeFlags_LX500.SuppressAlignmentNeededFlag); the printer does not store it.</summary>
        public bool SuppressAlignmentNeeded { get { return _suppressAlignmentNeeded; } }

        public bool PaperOutError { get { return Flag(ErrorFlags_LX500.PaperOut); } }
        public bool InkLowError { get { return Flag(ErrorFlags_LX500.InkLow); } }
        public bool TofEdgeSensingError { get { return Flag(ErrorFlags_LX500.TofEdgeSensingError); } }
        public bool LifterSystemError { get { return Flag(ErrorFlags_LX500.LifterSystemError); } }
        public bool CarrierStall { get { return Flag(ErrorFlags_LX500.CarrierStall); } }
        public bool CoverIsOpen { get { return Flag(ErrorFlags_LX500.CoverIsOpen); } }
        public bool PenTypeError { get { return Flag(ErrorFlags_LX500.PenTypeError); } }
        public bool FeedStall { get { return Flag(ErrorFlags_LX500.FeedStall); } }
        public bool CarrierServoError { get { return Flag(ErrorFlags_LX500.CarrierServoError); } }
        public bool NotUsedErrorBit { get { return Flag(ErrorFlags_LX500.NotUsedErrorBit); } }
        public bool PenDataError { get { return Flag(ErrorFlags_LX500.PenDataError); } }
        public bool PrintImageOutOfBounds { get { return Flag(ErrorFlags_LX500.PrintImageOutOfBounds); } }
        public bool AmbientTempOutOfRange { get { return Flag(ErrorFlags_LX500.AmbientTempOutOfRange); } }
        public bool PenShort { get { return Flag(ErrorFlags_LX500.PenShort); } }
        public bool ModelNumberError { get { return Flag(ErrorFlags_LX500.ModelNumberError); } }
        public bool BufferOverrunError { get { return Flag(ErrorFlags_LX500.BufferOverrunError); } }

        /// <summary>
        /// Hardware errors in the order they are shown, most serious first.
        /// </summary>
        private static readonly ErrorFlags_LX500[] _hardwareErrors =
        {
            ErrorFlags_LX500.CoverIsOpen, ErrorFlags_LX500.CarrierStall, ErrorFlags_LX500.CarrierServoError,
            ErrorFlags_LX500.FeedStall, ErrorFlags_LX500.LifterSystemError, ErrorFlags_LX500.TofEdgeSensingError,
            ErrorFlags_LX500.PenTypeError, ErrorFlags_LX500.PenDataError, ErrorFlags_LX500.PenShort,
            ErrorFlags_LX500.ModelNumberError, ErrorFlags_LX500.PrintImageOutOfBounds,
            ErrorFlags_LX500.BufferOverrunError, ErrorFlags_LX500.AmbientTempOutOfRange, ErrorFlags_LX500.NotUsedErrorBit
        };

        /// <summary>
        /// The RFID error the driver's tag programming waits on the user for (LangMonComm), None
        /// while it waits for nothing; it comes before the printer's own errors.
        /// </summary>
        public LX500Error RFIDSubsystemError { get; set; }

        /// <summary>True whenever ShowErrorWithPriority reports something.</summary>
        public new bool HasErrors { get { return ShowErrorWithPriority() != LX500Error.None; } }

        /// <summary>
        /// Returns a single error, the first that applies in this order: no valid status, RFID
        /// subsystem error, missing cartridge, hardware errors, paper out, low ink, alignment
        /// needed. A lower error stays hidden while a higher one stands.
        /// </summary>
        public LX500Error ShowErrorWithPriority()
        {
            // Without a valid status, NoPrinter is reported when the printer is offline and
            // NoStatus otherwise.
            if (!LastStatusValid)
                return PrinterOffline ? LX500Error.NoPrinter : LX500Error.NoStatus;
            if (RFIDSubsystemError != LX500Error.None)
                return RFIDSubsystemError;
            if (!IsCartridgeInstalled)
                return LX500Error.NoCartridge;
            // The array order decides the winner: with the cover open and a feed stall both
            // flagged, CoverIsOpen is returned.
            foreach (ErrorFlags_LX500 flag in _hardwareErrors)
            {
                if (Flag(flag))
                    return ToError(flag);
            }
            if (PaperOutError)
                return LX500Error.PaperOut;
            if (InkLowError)
                return LX500Error.InkLow;
            if (IsAlignmentNeeded)
                return LX500Error.AlignmentNeeded;
            return LX500Error.None;
        }

        /// <summary>LX500Error numbers from PaperOut (12) up follow the error bits in order.</summary>
        private static LX500Error ToError(ErrorFlags_LX500 flag)
        {
            // Precondition: flag has exactly one bit set. Example: a flag of 0x04 stops at bit 2
            // and gives PaperOut + 2.
            int bit = 0;
            while ((1 << bit) != (int)flag)
                bit++;
            return LX500Error.PaperOut + bit;
        }

        private bool Flag(ErrorFlags_LX500 flag)
        {
            return (ErrorFlags & flag) != 0;
        }

        private Int16 FillerInt16(int index)
        {
            // Example: Filler bytes 0xFF and 0xF6 give 0xFFF6, which the Int16 cast reads as -10.
            return (Int16)((_status.Filler[index] << 8) | _status.Filler[index + 1]);
        }

        #endregion

        #region Settings

        /// <summary>
        /// The setting is carried in an LX500PrintHeader, and SendAndRefresh sends it and then
        /// refreshes the status.
        /// </summary>
        public bool SetTOFSensorType(TOFSensorTypeSelect tofSensorSelect)
        {
            return SendAndRefresh(new LX500PrintHeader(tofSensorSelect).ToArray());
        }

        public bool SetPresentMode(PresentMode presentMode)
        {
            return SendAndRefresh(new LX500PrintHeader(presentMode).ToArray());
        }

        public bool SetNumberOfLabelsForPresentOnCount(int count)
        {
            return SetByte(SystemPageOffset_LX500.NumLabelsForPresentOnCountOffset, count);
        }

        public bool SetLabelsPerWipe(int newLabelsPerWipe)
        {
            return SetByte(SystemPageOffset_LX500.NumLabelsPerPenWipeOffset, newLabelsPerWipe);
        }

        public bool SetPenIdleMaintenanceTimer(int SecondsBetweenSpit)
        {
            // The record stores half seconds, so 30 seconds is written as 60. SetByte keeps only
            // the low byte, so values up to 127 seconds are written as given.
            return SetByte(SystemPageOffset_LX500.PenIdleMaintenanceTimerOffset, SecondsBetweenSpit * 2);
        }

        public bool SetOffsets(SByte TOFOffset, SByte HorzOffset, SByte PresentOffset, SByte CutterOffset)
        {
            // The && stops at the first failed write, and offsets written before it stay changed.
            // The byte cast keeps the two's complement bits, so -3 is sent as 0xFD.
            return SetSystemPageValue((byte)SystemPageOffset_LX500.UserTOFOffsetOffset, (byte)TOFOffset)
                && SetSystemPageValue((byte)SystemPageOffset_LX500.UserHorzOffsetOffset, (byte)HorzOffset)
                && SetSystemPageValue((byte)SystemPageOffset_LX500.UserPresentOffsetOffset, (byte)PresentOffset)
                && SetSystemPageValue((byte)SystemPageOffset_LX500.UserCutterOffsetOffset, (byte)CutterOffset);
        }

        /// <summary>
        /// Nothing is sent to the printer, so this cannot fail.
        /// </summary>
        public bool SetSuppressAlignmentNeeded(bool fSuppressAlignmentNeeded)
        {
            _suppressAlignmentNeeded = fSuppressAlignmentNeeded;
            return true;
        }

        public bool SetRFIDOffset(Int16 value)
        {
            // Build sends the Int16 high byte first.
            return SendAndRefresh(LX500Commands.Build(LX500Commands.RFIDOffset, value));
        }

        public bool LeftEdgeScanEveryXLabels(int numLabels)
        {
            // Sent as a big-endian UInt16, where 0 turns the scan off. Example: 300 is sent as
            // 0x01, 0x2C.
            return SendAndRefresh(LX500Commands.Build(LX500Commands.LeftEdgeScan, (byte)(numLabels >> 8), (byte)numLabels));
        }

        public bool ResetToFactoryDefaults()
        {
            return SendAndRefresh(LX500Commands.Build(LX500Commands.FactoryDefaults));
        }

        /// <summary>
        /// Only the low byte of value is written.
        /// </summary>
        private bool SetByte(SystemPageOffset_LX500 offset, int value)
        {
            return SetSystemPageValue((byte)offset, (byte)value);
        }

        #endregion

        #region Paper moves and maintenance

        /// <summary>
        /// Also fails while the fresh status still asks for an alignment, unless the library's
        /// suppress flag is on.
        /// </summary>
        public bool AlignPrinter() { return SendAndWait(LX500Commands.AlignPrinthead) && !IsAlignmentNeeded; }
        public bool CleanPrinter() { return SendAndWait(LX500Commands.CleanPrinthead); }
        public bool FeedPaper() { return SendAndWait(LX500Commands.FeedPaper); }
        public bool SendRejectPrint() { return SendAndWait(LX500Commands.RejectPrint); }
        public bool SendOffsetPrint() { return SendAndWait(LX500Commands.OffsetPrint); }
        public bool MoveToRFIDRead() { return SendAndWait(LX500Commands.MoveToRFIDRead); }

        public bool MoveTag(Int16 steps)
        {
            // Unlike SendAndWait, the error flags are not checked after the move; only the send
            // and the busy wait count.
            return SendCommand(LX500Commands.Build(LX500Commands.MoveTag, steps)) && MonitorForBusyCompletion(CommandTimeoutSeconds);
        }

        /// <summary>
        /// Sends the command and waits until the printer has finished it, so the status is current;
        /// false when the printer then reports an error that stops it (low ink does not).
        /// </summary>
        private bool SendAndWait(byte command)
        {
            // ~InkLow masks out the low ink bit, so any other error bit, or a missing or unknown
            // cartridge, makes the command fail.
            return SendCommand(LX500Commands.Build(command)) && MonitorForBusyCompletion(CommandTimeoutSeconds)
                && IsCartridgeInstalled && (ErrorFlags & ~ErrorFlags_LX500.InkLow) == ErrorFlags_LX500.None;
        }

        public bool WaitForCartridgeStatus(PeriodicBailCheckDelegate periodicCheck, CartridgeStatus desiredStatusBits, int timeoutSeconds, bool fCheckBitsSet = true)
        {
            // With fCheckBitsSet every desired bit must be set; without it none may be set.
            // Example: desired Busy waits for Busy to clear when fCheckBitsSet is false.
            return Poll(timeoutSeconds, periodicCheck, () =>
                fCheckBitsSet ? (CartridgeStatus & desiredStatusBits) == desiredStatusBits
                              : (CartridgeStatus & desiredStatusBits) == 0);
        }

        public bool MonitorForBusyCompletion(int timeoutSeconds = 60)
        {
            // Both the system status and the cartridge's own Busy bit must be clear.
            return Poll(timeoutSeconds, null, () =>
                PrinterStatus != SystemStatus.Busy && (CartridgeStatus & CartridgeStatus.Busy) == 0);
        }

        public bool WaitForPrinterIdle(int timeoutSeconds = 20)
        {
            return Poll(timeoutSeconds, null, () => PrinterStatus == SystemStatus.Idle);
        }

        /// <summary>
        /// Reads the status until done() holds; false on timeout, a failed read or when
        /// periodicCheck asks to stop.
        /// </summary>
        private bool Poll(int timeoutSeconds, PeriodicBailCheckDelegate periodicCheck, Func<bool> done)
        {
            // The deadline is checked only after a status read, so even a timeout of 0 reads once.
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (true)
            {
                if (!GetStatus(false))
                    return false;
                // done is tested before the deadline, so a condition met on the last read still
                // returns true.
                if (done())
                    return true;
                // A true from periodicCheck means stop waiting.
                if (DateTime.Now >= end || (periodicCheck != null && periodicCheck()))
                    return false;
                Thread.Sleep(PollMilliseconds);
            }
        }

        #endregion

        #region RFID

        public bool SendRFIDData(string sData)
        {
            // ASCII encoding turns each char into one byte, so the string length equals the
            // payload length Build checks.
            if (sData.Length > LX500Commands.MaxPayload)
            {
                _trace.LogError("SendRFIDData: text too long for one command: " + sData.Length);
                return false;
            }
            return SendCommand(LX500Commands.Build(LX500Commands.RFIDData, sData));
        }

        /// <summary>
        /// Reads the RFID module's reply until it ends with statusMarker, trying retries more
        /// times retryInterval milliseconds apart; returns what arrived ("" for nothing).
        /// </summary>
        public string ReadRFIDData(string statusMarker, uint retries, int retryInterval)
        {
            // Replies are appended across attempts, and each attempt sends the reply request
            // again. Example: retries 3 and retryInterval 200 give up to 4 reads and 600 ms of
            // sleep.
            string reply = "";
            for (uint attempt = 0; attempt <= retries; attempt++)
            {
                byte[] bytes = WindowsPrinterBridge.SendAndRead(PrinterName, LX500Commands.Build(LX500Commands.RFIDReply), MaxRFIDReply);
                if (bytes != null)
                    reply += Encoding.ASCII.GetString(bytes);
                // TrimEnd lets trailing whitespace or line ends follow the marker.
                if (reply.TrimEnd().EndsWith(statusMarker))
                    break;
                // No sleep follows the last attempt.
                if (attempt < retries)
                    Thread.Sleep(retryInterval);
            }
            return reply;
        }

        public bool RFIDCmd(string cmd, string statusMarker, ref string responseData, uint retries, int retryInterval)
        {
            // Cleared first, so a failed send leaves "" in responseData.
            responseData = "";
            if (!SendRFIDData(cmd))
                return false;
            responseData = ReadRFIDData(statusMarker, retries, retryInterval);
            // Complete only when the accumulated reply ends with the marker; partial text is still
            // returned in responseData.
            bool complete = responseData.TrimEnd().EndsWith(statusMarker);
            if (!complete)
                _trace.LogError("RFIDCmd: no complete reply to " + cmd);
            return complete;
        }

        /// <summary>
        /// Queues an RFID write of sData to memory bank bSegment; it is encoded when the job prints.
        /// </summary>
        public void SendRFIDToPrinterQueue(string sData, byte bSegment)
        {
            byte[] text = Encoding.ASCII.GetBytes(sData);
            // The segment byte takes one payload byte, so at most 254 text bytes fit: 254 + 1 =
            // 255 = MaxPayload.
            if (text.Length >= LX500Commands.MaxPayload)
            {
                _trace.LogError("SendRFIDToPrinterQueue: data too long: " + text.Length);
                return;
            }
            // The payload is the segment byte followed by the ASCII data.
            byte[] command = LX500Commands.Build(LX500Commands.RFIDQueueData, new[] { bSegment }.Concat(text).ToArray());
            // Sent through the spooler as its own one-page raw document under RFIDQueueDocName,
            // not through SendCommand.
            PrintHelper.SendRawJob(PrinterName, command, RFIDQueueDocName);
        }

        #endregion
    }
}
