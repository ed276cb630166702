/*
 * Assembles a support bundle in a given folder. It copies each .log file from LogFolder, then
 * writes Report.txt with the user's description, the program, OS and driver versions, and, when
 * the printer's status can be read, its status values. A localized message naming the folder is
 * handed back through the out parameter. One shared instance is used, and LogFolder can be changed
 * before a report is made.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using ElreVel.PrinterLibrary;
using LX500_StatusMon.Properties;

namespace LX500_StatusMon
{
    /// <summary>
    /// Puts together what support asks for: the program's log files and a text with the user's
    /// description, the versions and the printer's status values.
    /// </summary>
    internal class TorlafenSupportReportST
    {
        private static readonly TorlafenSupportReportST MyInstance = new TorlafenSupportReportST();

        private TorlafenSupportReportST()
        {
        }

        public static TorlafenSupportReportST Instance
        {
            get { return MyInstance; }
        }

        /// <summary>
        /// The folder App sets TracerST up to write the log files to.
        /// </summary>
        internal string LogFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElreVel", "LX500_StatusMon", "Logs");

        public void GenerateReport(string folder, string description, out string message)
        {
            // CreateDirectory does nothing when the folder already exists. Files already there
            // with the same names are overwritten by File.Create and WriteAllText.
            Directory.CreateDirectory(folder);

            // The log file is still open for writing, so it is read with sharing rather than copied.
            if (Directory.Exists(LogFolder))
                foreach (string log in Directory.GetFiles(LogFolder, "*.log"))
                    using (FileStream source = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (FileStream copy = File.Create(Path.Combine(folder, Path.GetFileName(log))))
                        source.CopyTo(copy);

            StringBuilder report = new StringBuilder();
            report.AppendLine(description);
            report.AppendLine();
            report.AppendLine("Program: " + Assembly.GetExecutingAssembly().GetName().Version);
            report.AppendLine("OS: " + Environment.OSVersion);
            report.AppendLine("Driver: " + WindowsPrinterBridge.GetPrinterDriverVersion(Settings.Default.PrinterDriverDLL));

            // A fresh printer object is built from the saved name, separate from the main
            // window's, so its status is read anew here.
            ILX500Printer printer = new LX500Printer(Settings.Default.PrinterName);
            report.AppendLine("Printer: " + printer.PrinterName);
            // When the status read fails, the report gets a single line instead of the printer
            // values, and the file is still written.
            if (printer.GetStatus(false))
            {
                report.AppendLine("Firmware: " + printer.FirmwareVersion + " " + printer.FirmwareDate + " (" + printer.PgaVersion + ")");
                report.AppendLine("Serial number: " + printer.DeviceSerialNumber + "  USB: " + printer.USBSerialNumber);
                report.AppendLine("Status: " + printer.PrinterStatus + "  Error: " + printer.ShowErrorWithPriority());
                report.AppendLine("Cartridge: " + printer.CartridgeInstalled + "  Ink: " + printer.InkPercent + "%  Alignment needed: " + printer.IsAlignmentNeeded);
                report.AppendLine("Paper in: " + printer.PaperIsIn + "  At TOF: " + printer.PaperIsAtTOF + "  Cover open: " + printer.CoverIsOpen);
                report.AppendLine("Total prints: " + printer.TotalPrints + "  Pages: " + printer.TotalPageCount);
                report.AppendLine("Seconds between spits: " + printer.SecondsBetweenSpits + "  Labels between wipes: " + printer.LabelsBetweenWipes);
                report.AppendLine("Jobs in queue: " + printer.GetNumberOfPrintJobs());
            }
            else
                report.AppendLine("Printer status could not be read.");

            File.WriteAllText(Path.Combine(folder, "Report.txt"), report.ToString());
            // The ReportSaved string receives the folder as its first format argument.
            message = string.Format(StringHandlerST.Instance.Get("ReportSaved"), folder);
        }
    }
}
