using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ElreVel.Logging;

namespace ElreVel.PrinterLibrary
{
    /// <summary>
    /// The printer's spooler queue and raw jobs.
    /// </summary>
    public static class PrintHelper
    {
        /// <summary>
        /// Document name of the library's own raw jobs; jobs named otherwise are user jobs.
        /// </summary>
        internal const string LibraryDocName = "ElreVel.PrinterLibrary";

        /// <summary>
        /// Returns the number of jobs in the printer's queue; userJobs receives the number of
        /// them the library did not send. Both are 0 when the queue cannot be read.
        /// </summary>
        public static int GetNumberOfPrintJobs(string printerName, ref int userJobs)
        {
            List<string> documents = GetJobDocuments(printerName);
            if (documents == null)
            {
                userJobs = 0;
                return 0;
            }
            userJobs = documents.FindAll(d => d == null || !d.StartsWith(LibraryDocName)).Count;
            return documents.Count;
        }

        /// <summary>
        /// Document names of the queued jobs in queue order, or null when the queue cannot be read.
        /// </summary>
        internal static List<string> GetJobDocuments(string printerName)
        {
            IntPtr handle;
            if (!WinSpool.OpenPrinter(printerName, out handle, IntPtr.Zero))
                return null;
            try
            {
                int needed, returned;
                WinSpool.EnumJobs(handle, 0, 999, 1, IntPtr.Zero, 0, out needed, out returned);
                var documents = new List<string>();
                if (needed == 0)
                    return documents;
                IntPtr buffer = Marshal.AllocHGlobal(needed);
                try
                {
                    if (!WinSpool.EnumJobs(handle, 0, 999, 1, buffer, needed, out needed, out returned))
                        return null;
                    int size = Marshal.SizeOf(typeof(WinSpool.JOB_INFO_1));
                    for (int i = 0; i < returned; i++)
                    {
                        var job = (WinSpool.JOB_INFO_1)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(WinSpool.JOB_INFO_1));
                        documents.Add(job.pDocument);
                    }
                    return documents;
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

        internal static bool CancelAllPrintJobs(string printerName)
        {
            IntPtr handle;
            if (!WinSpool.OpenPrinter(printerName, out handle, IntPtr.Zero))
                return false;
            bool purged = WinSpool.SetPrinter(handle, 0, IntPtr.Zero, WinSpool.PRINTER_CONTROL_PURGE);
            WinSpool.ClosePrinter(handle);
            return purged;
        }

        internal static bool SendRawJob(string printerName, byte[] data, string docName)
        {
            IntPtr handle;
            if (!WinSpool.OpenPrinter(printerName, out handle, IntPtr.Zero))
            {
                TracerST.Instance.LogError("PrintHelper: cannot open printer " + printerName);
                return false;
            }
            bool sent = WriteRawJob(handle, data, docName);
            WinSpool.ClosePrinter(handle);
            return sent;
        }

        /// <summary>
        /// One RAW document of one page holding data, on an open printer handle.
        /// </summary>
        internal static bool WriteRawJob(IntPtr handle, byte[] data, string docName)
        {
            var docInfo = new WinSpool.DOC_INFO_1 { pDocName = docName, pDatatype = "RAW" };
            if (WinSpool.StartDocPrinter(handle, 1, ref docInfo) == 0)
                return false;
            bool written = false;
            if (WinSpool.StartPagePrinter(handle))
            {
                IntPtr buffer = Marshal.AllocHGlobal(Math.Max(data.Length, 1));
                try
                {
                    Marshal.Copy(data, 0, buffer, data.Length);
                    int count;
                    written = WinSpool.WritePrinter(handle, buffer, data.Length, out count) && count == data.Length;
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
                WinSpool.EndPagePrinter(handle);
            }
            WinSpool.EndDocPrinter(handle);
            if (!written)
                TracerST.Instance.LogError("PrintHelper: writing job '" + docName + "' failed");
            return written;
        }
    }
}
