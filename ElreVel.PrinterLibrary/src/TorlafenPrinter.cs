/*
 * Wraps one spooler printer by name and keeps the last good status record in _status; firmware,
 * cartridge, ink and error values are worked out from that record each time a property is read.
 * GetStatus gets a fresh record from ReadStatusRecord, which sends a status request through
 * WindowsPrinterBridge.SendAndRead and keeps the reply only when its frame checks pass, then
 * raises StatusChanged. Commands that change the printer, such as the USB serial number and system
 * page writes, go out as raw jobs through SendAndRefresh, which reads the status again afterwards.
 * Queue queries and raw file or buffer jobs pass straight to PrintHelper under PrinterName. Until
 * the first good read the record is empty and the printer counts as offline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ElreVel.Logging;
using ElreVel.PrinterLibrary.Cartridges;
using ElreVel.PrinterLibrary.Statistics;

namespace ElreVel.PrinterLibrary
{
    /// <summary>
    /// What every model shares: identity, the status record read through the spooler, ink use,
    /// system page writes, USB serial numbers, the spooler queue and raw jobs.
    /// </summary>
    public class TorlafenPrinter : ITorlafenPrinter
    {
        /// <summary>
        /// The range is inclusive at both ends; USBSerialValueInRange checks against it and
        /// GenerateNewSerialNumber scans all 999 values in it.
        /// </summary>
        public const int MinUsbSerialNumber = 1;
        public const int MaxUsbSerialNumber = 999;

        /// <summary>
        /// Only a read that passes the frame checks replaces this record, so a failed read leaves
        /// the previous values in every derived property.
        /// </summary>
        private protected LX610Status _status;
        protected readonly TracerST _trace = TracerST.Instance;
        /// <summary>
        /// Set while reads keep failing, so only the first failure in a run is logged; the next
        /// good read clears it.
        /// </summary>
        private bool _readFailureLogged;

        public TorlafenPrinter(string printerName)
        {
            PrinterName = printerName;
            // The empty record already has its arrays allocated, so CharsToString and ErrorFlags
            // can index into it before any read.
            _status = EmptyRecord();
            PrinterOffline = true;
        }

        public event EventHandler StatusChanged;

        public PrinterStatistics Statistics { get; set; }
        public string PrinterName { get; private set; }
        /// <summary>USB ids; the spooler does not report them.</summary>
        public string VID { get; } = "";
        public string PID { get; } = "";
        /// <summary>
        /// The first four characters of the serial field, with NULs and spaces trimmed; this is ""
        /// on the empty record.
        /// </summary>
        public string USBSerialNumber { get { return CharsToString(_status.USBSerialNum, 0, 4); } }
        public string DriverName { get { return WindowsPrinterBridge.GetDriverName(PrinterName); } }
        /// <summary>
        /// VersionDate holds 16 characters: the first VersionLength are the firmware version and
        /// the rest are the date that FirmwareDate reads.
        /// </summary>
        public string FirmwareVersion { get { return CharsToString(_status.VersionDate, 0, LX500Commands.VersionLength); } }
        public string FirmwareDate { get { return CharsToString(_status.VersionDate, LX500Commands.VersionLength, 16 - LX500Commands.VersionLength); } }
        public int PgaVersion { get { return _status.PGAVersion; } }

        #region Status

        /// <summary>
        /// SendAndRefresh passes Notify false to read again without raising StatusChanged;
        /// FixEndian false leaves the multi-byte counters in the printer's byte order.
        /// </summary>
        public virtual bool GetStatus(bool Notify = true, bool FixEndian = true)
        {
            LX610Status record;
            bool valid = ReadStatusRecord(PrinterName, FixEndian, out record);
            if (valid)
                _status = record;
            else if (!_readFailureLogged)
                _trace.LogError("GetStatus: no status from printer " + PrinterName);
            // A failure sets this flag, so a following failure is not logged again; a success
            // clears it.
            _readFailureLogged = !valid;
            LastStatusValid = valid;
            PrinterOffline = !valid;
            // The hook runs after _status is replaced and before StatusChanged, so handlers
            // already see any state a subclass derives there.
            if (valid)
                OnStatusRead();
            // Listeners are told after a failed read too, which lets them show the printer as
            // offline.
            if (Notify)
                StatusChanged?.Invoke(this, EventArgs.Empty);
            return valid;
        }

        /// <summary>Runs after each good status read.</summary>
        protected virtual void OnStatusRead()
        {
        }

        public bool LastStatusValid { get; private set; }
        public bool PrinterOffline { get; private set; }

        public SystemStatus PrinterStatus
        {
            get
            {
                // Any code not listed, including the '\0' of the empty record, maps to Unknown.
                switch (_status.SystemStatus)
                {
                    case 'I': return SystemStatus.Idle;
                    case 'B': return SystemStatus.Busy;
                    case 'D': return SystemStatus.Printing;
                    case 'S': return SystemStatus.Paused;
                    case 'E': return SystemStatus.PowerUpCycle;
                    default: return SystemStatus.Unknown;
                }
            }
        }

        public bool IsPrinting { get { return PrinterStatus == SystemStatus.Printing; } }
        public bool HasErrors { get { return ErrorFlags != ErrorFlags_LX500.None; } }

        internal ErrorFlags_LX500 ErrorFlags
        {
            // Only the first two of the three ErrorFlag bytes make up the value, low byte first;
            // for example, bytes 0x01 and 0x02 give 0x0201.
            get { return (ErrorFlags_LX500)(_status.ErrorFlag[0] | (_status.ErrorFlag[1] << 8)); }
        }

        public CartridgeType CartridgeInstalled
        {
            get
            {
                // An ID of 0 means no cartridge; nonzero IDs that are not listed below give
                // Unknown.
                if (_status.LogIDCart1 == 0)
                    return CartridgeType.None;
                switch ((LogicalCartridgeID)_status.LogIDCart1)
                {
                    case LogicalCartridgeID.CartridgeLotusBW:
                    case LogicalCartridgeID.CartridgeLotusColor:
                    case LogicalCartridgeID.CartridgeLotusGalrotraPigmentColor:
                        return CartridgeType.Lotus;
                    case LogicalCartridgeID.CartridgeDXLColor:
                        return CartridgeType.DXL;
                    case LogicalCartridgeID.CartridgeLotusPigmentDXL:
                        return CartridgeType.PigmentDXL;
                    case LogicalCartridgeID.CartridgeRushmoreBW:
                    case LogicalCartridgeID.CartridgeRushmoreColor:
                        return CartridgeType.Rushmore;
                    case LogicalCartridgeID.CartridgeJunoColor:
                        return CartridgeType.Juno;
                    default:
                        return CartridgeType.Unknown;
                }
            }
        }

        /// <summary>
        /// The cartridge is looked up from the brand anew on each read and is not cached.
        /// </summary>
        public Cartridge Cartridge { get { return CartridgeFactory.FromBrand(CartridgeInstalled); } }

        public double InkPercent
        {
            get
            {
                Cartridge cartridge = Cartridge;
                // Covering a missing cartridge and a zero capacity avoids a division by zero.
                if (cartridge == null || cartridge.MaxSpitCount == 0)
                    return 0;
                // For example, with MaxSpitCount 1000 and 250 spits remaining this gives 25.0.
                return SpitsRemaining * 100.0 / cartridge.MaxSpitCount;
            }
        }

        /// <summary>
        /// Spits left of the colour used most; the cartridge is empty when any colour is.
        /// </summary>
        public ulong SpitsRemaining
        {
            get
            {
                Cartridge cartridge = Cartridge;
                if (cartridge == null)
                    return 0;
                // The largest use of the three colours decides; for example, cyan 300, magenta 700
                // and yellow 100 with a capacity of 1000 leave 300.
                ulong used = Math.Max(CyanSpitsUsed, Math.Max(MagentaSpitsUsed, YellowSpitsUsed));
                // Clamping to 0 stops the unsigned subtraction from wrapping when the counted use
                // exceeds the capacity.
                return used >= cartridge.MaxSpitCount ? 0 : cartridge.MaxSpitCount - used;
            }
        }

        public ulong CyanSpitsUsed { get { return _status.CyanMonoSpits; } }
        public ulong MagentaSpitsUsed { get { return _status.MagentaSpits; } }
        public ulong YellowSpitsUsed { get { return _status.YellowSpits; } }
        public UInt32 TotalPrints { get { return _status.TotalPrints; } }

        #endregion

        #region Serial numbers

        public bool USBSerialValueInRange(int value)
        {
            return value >= MinUsbSerialNumber && value <= MaxUsbSerialNumber;
        }

        public bool SerialNumberInUse(string value)
        {
            int number;
            // Text that is not a number counts as not in use.
            return int.TryParse(value, out number) && SerialNumberInUse(number);
        }

        /// <summary>
        /// True when another printer the spooler lists reports this USB serial number.
        /// </summary>
        public bool SerialNumberInUse(int value)
        {
            // Each call sends a status request to every other printer on the same driver.
            return OtherPrintersSerialNumbers().Contains(value);
        }

        public bool SetUsbSerialNumber(int value)
        {
            if (!USBSerialValueInRange(value))
            {
                _trace.LogError("SetUsbSerialNumber: value out of range " + value);
                return false;
            }
            // The value is sent as four zero-padded digits (42 becomes "0042") to match the
            // four-character field that USBSerialNumber reads; the result says only whether the
            // command was sent.
            return SendAndRefresh(LX500Commands.Build(LX500Commands.UsbSerialNumber, value.ToString("D4")));
        }

        /// <summary>
        /// The lowest in-range value neither this printer nor another one uses; 0 when every
        /// value is taken.
        /// </summary>
        public int GenerateNewSerialNumber()
        {
            List<int> used = OtherPrintersSerialNumbers();
            int own;
            // Adding this printer's own number makes the result differ from it too; a value that
            // cannot be parsed, such as "" before the first read, adds nothing.
            if (int.TryParse(USBSerialNumber, out own))
                used.Add(own);
            // Values are tried in ascending order; FirstOrDefault on ints yields 0 when all are
            // taken. For example, with {1, 2, 4} used the result is 3.
            return Enumerable.Range(MinUsbSerialNumber, MaxUsbSerialNumber - MinUsbSerialNumber + 1)
                             .FirstOrDefault(n => !used.Contains(n));
        }

        private List<int> OtherPrintersSerialNumbers()
        {
            // Only printers on this printer's driver are asked, so no other printer gets the
            // status request as a print job.
            var numbers = new List<int>();
            string driver = DriverName;
            foreach (string name in WindowsPrinterBridge.GetPrinterNames())
            {
                LX610Status record;
                int number;
                // The checks are ordered so that a status request goes out only after the name and
                // the driver match; a printer that gives no valid reply, or a serial that is not
                // numeric, is left out.
                if (name != PrinterName && WindowsPrinterBridge.GetDriverName(name) == driver
                    && ReadStatusRecord(name, true, out record)
                    && int.TryParse(CharsToString(record.USBSerialNum, 0, 4), out number))
                {
                    numbers.Add(number);
                }
            }
            return numbers;
        }

        #endregion

        #region System page, raw jobs and queue

        public bool SetSystemPageValue(byte offset, byte value)
        {
            return SendAndRefresh(LX500Commands.Build(LX500Commands.SystemPageWrite, offset, value));
        }

        public bool SetSystemPageValue(byte offset, Int16 value)
        {
            // The 16-bit value is sent high byte first, so 0x1234 goes out as 0x12 then 0x34; a
            // negative value keeps its two's complement bits.
            return SendAndRefresh(LX500Commands.Build(LX500Commands.SystemPageWrite, offset, (byte)((value >> 8) & 0xFF), (byte)(value & 0xFF)));
        }

        public void PrintRawFile(string fileLocation, string jobName = "")
        {
            // The whole file is read into memory first; File.ReadAllBytes throws for a missing
            // file, and nothing here catches that.
            byte[] data = File.ReadAllBytes(fileLocation);
            PrintHelper.SendRawJob(PrinterName, data, string.IsNullOrEmpty(jobName) ? PrintHelper.LibraryDocName : jobName);
        }

        public void SendBytesToPrinter(IntPtr pBytes, int dwCount, string jobName = "")
        {
            byte[] data = new byte[dwCount];
            // The dwCount bytes are copied into a managed array before the job is sent; the caller
            // keeps ownership of the native buffer.
            Marshal.Copy(pBytes, data, 0, dwCount);
            PrintHelper.SendRawJob(PrinterName, data, string.IsNullOrEmpty(jobName) ? PrintHelper.LibraryDocName : jobName);
        }

        public int GetNumberOfPrintJobs()
        {
            // The user job count is discarded; only the total is returned.
            int userJobs = 0;
            return PrintHelper.GetNumberOfPrintJobs(PrinterName, ref userJobs);
        }

        public int GetNumberOfPrintJobs(ref int numberOfUserJobs)
        {
            return PrintHelper.GetNumberOfPrintJobs(PrinterName, ref numberOfUserJobs);
        }

        /// <summary>Document name of the job at the head of the queue, or "" when there is none.</summary>
        public string GetNameOfCurrentJob()
        {
            List<string> documents = PrintHelper.GetJobDocuments(PrinterName);
            // A null list, an empty list and a null first document name all give "".
            return documents == null || documents.Count == 0 ? "" : documents[0] ?? "";
        }

        public bool IsJobsInQueue()
        {
            return GetNumberOfPrintJobs() > 0;
        }

        /// <summary>
        /// Each read queries the spooler again.
        /// </summary>
        public int JobsInQueue { get { return GetNumberOfPrintJobs(); } }

        public void CancelAllPrintJobs()
        {
            // A failed purge is only logged; callers get no result.
            if (!PrintHelper.CancelAllPrintJobs(PrinterName))
                _trace.LogError("CancelAllPrintJobs: purge failed on " + PrinterName);
        }

        /// <summary>Sends one of the library's commands as a raw job.</summary>
        protected bool SendCommand(byte[] command)
        {
            return PrintHelper.SendRawJob(PrinterName, command, PrintHelper.LibraryDocName);
        }

        /// <summary>Sends one of the library's commands and reads the status it leaves.</summary>
        protected bool SendAndRefresh(byte[] command)
        {
            bool sent = SendCommand(command);
            // The status is read even when the send failed, so LastStatusValid and PrinterOffline
            // stay current; the caller gets only the send result.
            GetStatus(false);
            return sent;
        }

        #endregion

        #region Status record

        /// <summary>
        /// Asks the printer for its status record and reads it; multi-byte values come big-endian
        /// and are swapped to the host's order when fixEndian is set.
        /// </summary>
        internal static bool ReadStatusRecord(string printerName, bool fixEndian, out LX610Status record)
        {
            record = EmptyRecord();
            // The reply must be exactly the size of the marshalled record.
            int size = Marshal.SizeOf(typeof(LX610Status));
            byte[] reply = WindowsPrinterBridge.SendAndRead(printerName, LX500Commands.Build(LX500Commands.StatusRequest), size);
            // The frame is checked by its length and by the start and end marker bytes; any
            // mismatch leaves the empty record in place and returns false.
            if (reply == null || reply.Length != size || reply[0] != LX500Commands.RecordStart || reply[size - 1] != LX500Commands.RecordEnd)
                return false;
            // Pinning keeps the garbage collector from moving the array while PtrToStructure reads
            // from its address; finally always releases the pin.
            GCHandle pinned = GCHandle.Alloc(reply, GCHandleType.Pinned);
            try
            {
                record = (LX610Status)Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), typeof(LX610Status));
            }
            finally
            {
                pinned.Free();
            }
            // Only the 16- and 32-bit fields below are swapped, and chars and bytes stay as they
            // are; for example, bytes 00 00 01 2C read little-endian give 0x2C010000, which swaps
            // back to 300.
            if (fixEndian)
            {
                record.FactoryTOFOffset = Endian.SwapUInt16(record.FactoryTOFOffset);
                record.FactoryHorzOffset = Endian.SwapUInt16(record.FactoryHorzOffset);
                record.FactoryPresentOffset = Endian.SwapUInt16(record.FactoryPresentOffset);
                record.FactoryCutterOffset = Endian.SwapUInt16(record.FactoryCutterOffset);
                record.CartridgeChanges = Endian.SwapUInt16(record.CartridgeChanges);
                record.MonoCartridgeChanges = Endian.SwapUInt16(record.MonoCartridgeChanges);
                record.TotalPrints = Endian.SwapUInt32(record.TotalPrints);
                record.YellowSpits = Endian.SwapUInt32(record.YellowSpits);
                record.MagentaSpits = Endian.SwapUInt32(record.MagentaSpits);
                record.CyanMonoSpits = Endian.SwapUInt32(record.CyanMonoSpits);
                record.CartridgeChangePos = Endian.SwapUInt16(record.CartridgeChangePos);
                record.CartridgeOEMID = Endian.SwapUInt16(record.CartridgeOEMID);
                record.CartridgeOEMIDAllowed = Endian.SwapUInt16(record.CartridgeOEMIDAllowed);
                record.HorizontalScanOffset = Endian.SwapUInt16(record.HorizontalScanOffset);
                record.ScannedHorizontalOffset = Endian.SwapUInt16(record.ScannedHorizontalOffset);
                record.CapTimer = Endian.SwapUInt16(record.CapTimer);
            }
            return true;
        }

        /// <summary>
        /// The array lengths set here are the lengths the properties index into.
        /// </summary>
        private static LX610Status EmptyRecord()
        {
            return new LX610Status
            {
                VersionDate = new char[16], ChecksumFW = new char[4], USBSerialNum = new char[4],
                ErrorFlag = new byte[3], Filler = new byte[16], FillerB = new byte[14], FillerSTMicro = new byte[18]
            };
        }

        protected static string CharsToString(char[] chars, int start, int length)
        {
            // NUL padding and spaces are trimmed from both ends, so "12\0\0" gives "12".
            return new string(chars, start, length).Trim('\0', ' ');
        }

        #endregion
    }
}
