using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using ElreVel.Logging;

namespace ElreVel.PrinterLibrary
{
    /// <summary>
    /// Two-way traffic with the printer through the spooler, the printers it lists and the
    /// printer driver.
    /// </summary>
    public static class WindowsPrinterBridge
    {
        /// <summary>
        /// File version of the driver DLL, or "Unknown" when there is no such file or it has no
        /// version.
        /// </summary>
        public static string GetPrinterDriverVersion(string dllPath)
        {
            if (string.IsNullOrEmpty(dllPath) || !File.Exists(dllPath))
                return "Unknown";
            string version = FileVersionInfo.GetVersionInfo(dllPath).FileVersion;
            return string.IsNullOrEmpty(version) ? "Unknown" : version;
        }

        /// <summary>
        /// Sends command as a raw job and reads the printer's answer (at most maxReply bytes); null
        /// when the printer cannot be opened, written or read.
        /// </summary>
        internal static byte[] SendAndRead(string printerName, byte[] command, int maxReply)
        {
            IntPtr handle;
            if (!WinSpool.OpenPrinter(printerName, out handle, IntPtr.Zero))
                return null;
            IntPtr buffer = Marshal.AllocHGlobal(maxReply);
            try
            {
                if (!PrintHelper.WriteRawJob(handle, command, PrintHelper.LibraryDocName))
                    return null;
                int read;
                if (!WinSpool.ReadPrinter(handle, buffer, maxReply, out read))
                    return null;
                byte[] reply = new byte[read];
                Marshal.Copy(buffer, reply, 0, read);
                return reply;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                WinSpool.ClosePrinter(handle);
            }
        }

        /// <summary>
        /// Names of the local and connected printers the spooler lists.
        /// </summary>
        internal static List<string> GetPrinterNames()
        {
            var names = new List<string>();
            int flags = WinSpool.PRINTER_ENUM_LOCAL | WinSpool.PRINTER_ENUM_CONNECTIONS;
            int needed, returned;
            WinSpool.EnumPrinters(flags, null, 4, IntPtr.Zero, 0, out needed, out returned);
            if (needed == 0)
                return names;
            IntPtr buffer = Marshal.AllocHGlobal(needed);
            try
            {
                if (!WinSpool.EnumPrinters(flags, null, 4, buffer, needed, out needed, out returned))
                {
                    TracerST.Instance.LogError("WindowsPrinterBridge: EnumPrinters failed");
                    return names;
                }
                int size = Marshal.SizeOf(typeof(WinSpool.PRINTER_INFO_4));
                for (int i = 0; i < returned; i++)
                {
                    var info = (WinSpool.PRINTER_INFO_4)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(WinSpool.PRINTER_INFO_4));
                    names.Add(info.pPrinterName);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return names;
        }

        /// <summary>
        /// Name of the printer's driver, or "" when it cannot be read.
        /// </summary>
        internal static string GetDriverName(string printerName)
        {
            IntPtr handle;
            if (!WinSpool.OpenPrinter(printerName, out handle, IntPtr.Zero))
                return "";
            try
            {
                int needed;
                WinSpool.GetPrinterDriver(handle, null, 1, IntPtr.Zero, 0, out needed);
                if (needed == 0)
                    return "";
                IntPtr buffer = Marshal.AllocHGlobal(needed);
                try
                {
                    if (!WinSpool.GetPrinterDriver(handle, null, 1, buffer, needed, out needed))
                        return "";
                    return ((WinSpool.DRIVER_INFO_1)Marshal.PtrToStructure(buffer, typeof(WinSpool.DRIVER_INFO_1))).pName ?? "";
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            finally
            {
                WinSpool.ClosePrinter(handle);
            }
        }
    }
}
