using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ElreVel.PrinterLibrary.Cartridges;

namespace ElreVel.PrinterLibrary.Statistics
{
    /// <summary>
    /// Print statistics of one printer: the last job's labels and ink, the cost per cartridge and
    /// the measured jobs, kept per printer under the user's application data.
    /// </summary>
    public class PrinterStatistics
    {
        private string _printerName;
        private string _jobName = "";
        private uint _jobStartPrints;
        private ulong[] _jobStartSpits;
        private double _lastSpitsPerLabel;
        private ulong _lastMaxSpitCount;

        public CartridgeType CartridgeType { get; private set; }
        public double CostPerCart { get; set; }
        public double CostPerCartInitialDefault { get; private set; }
        public string LastPrintFileName { get; private set; } = "";
        public uint TotalLabelsInLastJob { get; private set; }
        public List<SavedJob> SavedJobs { get; } = new List<SavedJob>();

        /// <summary>
        /// Reads the printer's last status: a job is measured from the refresh that first sees it
        /// in the queue to the refresh that sees it gone.
        /// </summary>
        public void Refresh(ILX500Printer printer)
        {
            CartridgeType = printer.CartridgeInstalled;
            CostPerCartInitialDefault = printer.Cartridge?.CartridgeCost ?? 0;
            if (printer.PrinterName != _printerName)
            {
                _printerName = printer.PrinterName;
                _jobName = "";
                Load();
            }

            string jobName = printer.GetNameOfCurrentJob() ?? "";
            if (jobName == _jobName)
            {
                return;
            }
            if (_jobName != "")
            {
                EndJob(printer);
            }
            _jobName = jobName;
            _jobStartPrints = printer.TotalPrints;
            _jobStartSpits = Spits(printer);
        }

        /// <summary>
        /// Keeps the cost per cartridge and the saved jobs of the printer for later runs.
        /// </summary>
        public void Save(ITorlafenPrinter printer)
        {
            // Before the first Refresh of this printer its saved values are not loaded yet and
            // writing would replace them.
            if (printer.PrinterName != _printerName)
            {
                return;
            }
            string file = FileFor(printer.PrinterName);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var lines = new List<string> { CostPerCart.ToString("R", CultureInfo.InvariantCulture) };
            lines.AddRange(SavedJobs.Select(j => string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}", j.Labels, j.CostPerLabel, j.FileName)));
            File.WriteAllLines(file, lines);
        }

        /// <summary>
        /// False while no job with labels and ink has been measured or no cartridge size is known.
        /// </summary>
        public bool GetLastPrintCost(ref decimal perLabelPrice, ref int labelsPerCart)
        {
            if (_lastSpitsPerLabel <= 0 || _lastMaxSpitCount == 0)
            {
                return false;
            }
            perLabelPrice = (decimal)(CostPerCart * _lastSpitsPerLabel / _lastMaxSpitCount);
            labelsPerCart = (int)(_lastMaxSpitCount / _lastSpitsPerLabel);
            return true;
        }

        private void EndJob(ILX500Printer printer)
        {
            if (printer.TotalPrints <= _jobStartPrints)
            {
                return;
            }
            LastPrintFileName = _jobName;
            TotalLabelsInLastJob = printer.TotalPrints - _jobStartPrints;
            // MaxSpitCount is per colour and the cartridge is spent when one colour is, so the
            // colour that went down most is the ink the job used.
            ulong[] spits = Spits(printer);
            double used = 0;
            for (int i = 0; i < spits.Length; i++)
            {
                used = Math.Max(used, (double)spits[i] - _jobStartSpits[i]);
            }
            _lastSpitsPerLabel = used / TotalLabelsInLastJob;
            _lastMaxSpitCount = printer.Cartridge?.MaxSpitCount ?? 0;
            decimal perLabelPrice = 0;
            int labelsPerCart = 0;
            GetLastPrintCost(ref perLabelPrice, ref labelsPerCart);
            SavedJobs.Add(new SavedJob { FileName = LastPrintFileName, Labels = TotalLabelsInLastJob, CostPerLabel = perLabelPrice });
        }

        private static ulong[] Spits(ITorlafenPrinter printer)
        {
            return new[] { printer.CyanSpitsUsed, printer.MagentaSpitsUsed, printer.YellowSpitsUsed };
        }

        /// <summary>
        /// Restores the cost per cartridge and the saved jobs; the last of them is the last job.
        /// </summary>
        private void Load()
        {
            SavedJobs.Clear();
            string file = FileFor(_printerName);
            if (!File.Exists(file))
            {
                CostPerCart = CostPerCartInitialDefault;
                return;
            }
            string[] lines = File.ReadAllLines(file);
            CostPerCart = double.Parse(lines[0], CultureInfo.InvariantCulture);
            foreach (string line in lines.Skip(1))
            {
                string[] parts = line.Split(new[] { '\t' }, 3);
                SavedJobs.Add(new SavedJob
                {
                    Labels = uint.Parse(parts[0], CultureInfo.InvariantCulture),
                    CostPerLabel = decimal.Parse(parts[1], CultureInfo.InvariantCulture),
                    FileName = parts[2]
                });
            }
            SavedJob last = SavedJobs.LastOrDefault();
            if (last != null)
            {
                LastPrintFileName = last.FileName;
                TotalLabelsInLastJob = last.Labels;
            }
        }

        private static string FileFor(string printerName)
        {
            // Network printer names hold backslashes, which a file name cannot.
            string name = string.Concat(printerName.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '\\' ? '_' : c));
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ElreVel", "PrinterStatistics", name + ".txt");
        }
    }

    /// <summary>
    /// One measured print job.
    /// </summary>
    public class SavedJob
    {
        public string FileName { get; set; }
        public uint Labels { get; set; }
        public decimal CostPerLabel { get; set; }
    }
}
