/*
 * Declares the winspool.drv entry points and the marshalled records the library passes through
 * them, with Unicode strings throughout. Enumeration and driver calls are made twice: first with a
 * null buffer to learn the size needed, then with a buffer of that size.
 */
using System;
using System.Runtime.InteropServices;

namespace ElreVel.PrinterLibrary
{
    /// <summary>
    /// The Windows spooler calls the library uses; every call to winspool.drv goes through here.
    /// </summary>
    internal static class WinSpool
    {
        /// <summary>
        /// The two enumeration flags are combined so that EnumPrinters lists both local printers
        /// and connections.
        /// </summary>
        public const int PRINTER_ENUM_LOCAL = 0x02;
        public const int PRINTER_ENUM_CONNECTIONS = 0x04;
        /// <summary>
        /// Passing this command to SetPrinter deletes every job queued on the printer.
        /// </summary>
        public const int PRINTER_CONTROL_PURGE = 3;

        /// <summary>
        /// This record is passed by reference to StartDocPrinter to name the job and its data type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DOC_INFO_1
        {
            public string pDocName;
            public string pOutputFile;
            public string pDatatype;
        }

        /// <summary>
        /// The field order and types must match the native level 1 job record, because results are
        /// read one record at a time at the marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct JOB_INFO_1
        {
            public int JobId;
            public string pPrinterName;
            public string pMachineName;
            public string pUserName;
            public string pDocument;
            public string pDatatype;
            public string pStatus;
            public int Status;
            public int Priority;
            public int Position;
            public int TotalPages;
            public int PagesPrinted;
            public SYSTEMTIME Submitted;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            public ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
        }

        /// <summary>
        /// GetPrinterNames steps through a buffer of these level 4 records by their marshalled size
        /// and reads only pPrinterName.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PRINTER_INFO_4
        {
            public string pPrinterName;
            public string pServerName;
            public int Attributes;
        }

        /// <summary>
        /// Level 1 driver information carries only the driver name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DRIVER_INFO_1
        {
            public string pName;
        }

        /// <summary>
        /// EntryPoint names the wide-character export explicitly; SetLastError lets
        /// Marshal.GetLastWin32Error report why a call failed.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// This returns the new job's id, and 0 when the document could not be started.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int StartDocPrinter(IntPtr hPrinter, int level, ref DOC_INFO_1 pDocInfo);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBuf, int cbBuf, out int pcWritten);

        /// <summary>
        /// SendAndRead uses this call on the same handle after writing a job, to collect the
        /// printer's reply.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ReadPrinter(IntPtr hPrinter, IntPtr pBuf, int cbBuf, out int pNoBytesRead);

        [DllImport("winspool.drv", EntryPoint = "EnumJobsW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool EnumJobs(IntPtr hPrinter, int firstJob, int noJobs, int level, IntPtr pJob, int cbBuf, out int pcbNeeded, out int pcReturned);

        [DllImport("winspool.drv", EntryPoint = "SetPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SetPrinter(IntPtr hPrinter, int level, IntPtr pPrinter, int command);

        /// <summary>
        /// Called first with IntPtr.Zero and 0 so that pcbNeeded reports the buffer size.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "EnumPrintersW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool EnumPrinters(int flags, string name, int level, IntPtr pPrinterEnum, int cbBuf, out int pcbNeeded, out int pcReturned);

        [DllImport("winspool.drv", EntryPoint = "GetPrinterDriverW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetPrinterDriver(IntPtr hPrinter, string pEnvironment, int level, IntPtr pDriverInfo, int cbBuf, out int pcbNeeded);
    }
}
