using System;
using System.IO;
using ElreVel.PrinterLibrary;
using ElreVel.PrinterLibrary.Statistics;
using Xunit;

namespace LX500_StatusMon.Tests
{
    [Collection("Printer")]
    public class CostTests : IDisposable
    {
        // Mono places the application data folder under XDG_CONFIG_HOME.
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _config = Path.Combine(Path.GetTempPath(), "lx500cost" + Guid.NewGuid().ToString("N"));
        private readonly LX500Printer _printer;

        public CostTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            Stub.Set("reset", "1");
            _printer = new LX500Printer("LX500");
            _printer.GetStatus();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            if (Directory.Exists(_config))
            {
                Directory.Delete(_config, true);
            }
        }

        /// <summary>
        /// A user job held by a printer error, seen in the queue, then printed once the error clears.
        /// </summary>
        private void PrintJob(PrinterStatistics stats, string job)
        {
            Stub.Set("error", "128");
            Stub.Set("job", job);
            _printer.GetStatus();
            stats.Refresh(_printer);
            Stub.Set("error", "0");
            _printer.GetStatus();
            stats.Refresh(_printer);
        }

        [Fact]
        public void PrintedJobGivesLabelsCostPerLabelAndLabelsPerCart()
        {
            var stats = new PrinterStatistics();
            stats.Refresh(_printer);
            decimal perLabel = 0;
            int perCart = 0;
            Assert.False(stats.GetLastPrintCost(ref perLabel, ref perCart));

            PrintJob(stats, "Invoice,5");

            Assert.Equal("Invoice", stats.LastPrintFileName);
            Assert.Equal(5u, stats.TotalLabelsInLastJob);
            Assert.True(stats.GetLastPrintCost(ref perLabel, ref perCart));
            // The stand-in's label uses 2,000,000 spits of cyan, its most used colour; a Lotus
            // cartridge holds 1,444,000,000 per colour and costs 54.95.
            Assert.Equal(722, perCart);
            Assert.Equal(54.95 * 2 / 1444, (double)perLabel, 6);
        }

        [Fact]
        public void SavedCostPerCartAndJobsComeBackInNewStatistics()
        {
            var stats = new PrinterStatistics();
            stats.Refresh(_printer);
            Assert.Equal(_printer.Cartridge.CartridgeCost, stats.CostPerCart);
            PrintJob(stats, "Shelf tags,2");
            stats.CostPerCart = 12.5;
            stats.Save(_printer);

            var again = new PrinterStatistics();
            again.Refresh(_printer);

            Assert.Equal(12.5, again.CostPerCart);
            SavedJob job = Assert.Single(again.SavedJobs);
            Assert.Equal("Shelf tags", job.FileName);
            Assert.Equal(2u, job.Labels);
            Assert.True(job.CostPerLabel > 0);

            // After a restart the tab shows the last job, and no estimate until a job is measured:
            // the saved cost per label was worked out with the cost per cartridge of that time.
            Assert.Equal("Shelf tags", again.LastPrintFileName);
            Assert.Equal(2u, again.TotalLabelsInLastJob);
            decimal perLabel = 0;
            int perCart = 0;
            Assert.False(again.GetLastPrintCost(ref perLabel, ref perCart));
            PrintJob(again, "Invoice,5");
            Assert.True(again.GetLastPrintCost(ref perLabel, ref perCart));
            Assert.Equal(722, perCart);
            Assert.Equal(12.5 * 2 / 1444, (double)perLabel, 6);
        }
    }
}
