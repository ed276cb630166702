/*
 * Tests the settings tab's services: language selection, the support report and the update check.
 * The fields save the thread cultures and the settings these tests change, and Dispose restores
 * them, so other tests see the original values. Check prepares one update check against the
 * stubs/updates folder. It points the update location there, uses this test assembly as the driver
 * DLL, sets the stub's firmware version, and refreshes a new printer's status before calling
 * Updates.Check.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using ElreVel.PrinterLibrary;
using ElreVel.Utilities;
using LX500_StatusMon.Properties;
using Xunit;

namespace LX500_StatusMon.Tests
{
    /// <summary>
    /// The settings tab's services: languages, the support report and the update check against
    /// the update folder in stubs/ and the printer stand-in.
    /// </summary>
    [Collection("Printer")]
    public class SettingsServicesTests : IDisposable
    {
        /// <summary>
        /// Four levels up from the build output is the repository root. The trailing slash makes a
        /// Uri built from this path name a folder.
        /// </summary>
        static readonly string StubUpdates = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/updates/"));
        /// <summary>
        /// Both cultures are saved, because SetLanguage changes the UI culture and one test sets
        /// the current culture.
        /// </summary>
        readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture, _uiCulture = Thread.CurrentThread.CurrentUICulture;
        readonly int _language = Settings.Default.Language;
        readonly string _location = Settings.Default.UpdateLocation, _driverDll = Settings.Default.PrinterDriverDLL;
        readonly bool _beta = Settings.Default.BetaUpdates;

        public SettingsServicesTests()
        {
            StringHandlerST.Instance.ResManager = Resources.ResourceManager;
            Stub.Set("reset", "");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            Settings.Default.Language = _language;
            Settings.Default.UpdateLocation = _location;
            Settings.Default.PrinterDriverDLL = _driverDll;
            Settings.Default.BetaUpdates = _beta;
        }

        [Fact]
        public void SetLanguageSwitchesTheCultureTheStringsAreLookedUpIn()
        {
            // The list the settings tab offers.
            Assert.Equal(new[] { "English", "Italiano" }, EnumUtil.ToEnumerable<Languages>().Select(language => EnumUtil.GetEnumDescription(language)));
            // With tryParents false, each ResourceSet holds only its own culture's entries, not
            // fallbacks. Equal sorted key lists therefore mean every English string has an Italian
            // one.
            ResourceSet english = Resources.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false);
            ResourceSet italian = Resources.ResourceManager.GetResourceSet(new CultureInfo("it"), true, false);
            string[] keys = english.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).OrderBy(key => key).ToArray();
            Assert.Equal(keys, italian.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).OrderBy(key => key));

            // Switching to Italian sets the thread's UI culture to "it". The handler then returns
            // the Italian text for every key.
            LanguagesST.Instance.SetLanguage(Languages.Italian);
            Assert.Equal("it", CultureInfo.CurrentUICulture.Name);
            Assert.Equal(Languages.Italian, LanguagesST.Instance.GetCurrentLanguage());
            Assert.Equal("Avanti", StringHandlerST.Instance.Get("Next"));
            Assert.All(keys, key => Assert.Equal(italian.GetString(key), StringHandlerST.Instance.Get(key)));

            LanguagesST.Instance.SetLanguage(Languages.English);
            Assert.Equal("Next", StringHandlerST.Instance.Get("Next"));
        }

        [Theory]
        [InlineData("it-CH", 2)]       // Italian
        [InlineData("de-AT", 1)]       // not offered: English
        public void CurrentCultureLanguageIsSavedAsTheSetting(string culture, int expected)
        {
            // Mono's settings provider saves a setting still at its default as an empty value;
            // set every one so the saved file keeps the defaults for the next run.
            foreach (SettingsProperty property in Settings.Default.Properties)
                Settings.Default[property.Name] = Settings.Default[property.Name];
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            // The setting starts at 0, which neither case expects, so the assert shows that
            // SetCurrentCultureLanguage wrote the value.
            Settings.Default.Language = 0;
            LanguagesST.Instance.SetCurrentCultureLanguage();
            Assert.Equal(expected, Settings.Default.Language);
            Assert.Equal((Languages)expected, LanguagesST.Instance.GetCurrentLanguage());
        }

        [Fact]
        public void ReportHoldsTheLogsTheDescriptionAndThePrinterStatus()
        {
            // A GUID in "N" format (32 hex digits) gives each run its own folder under the temp
            // path.
            string logs = Path.Combine(Path.GetTempPath(), "lx500logs" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "LX500_StatusMon.log"), "status polled");
            TorlafenSupportReportST report = TorlafenSupportReportST.Instance;
            string savedLogFolder = report.LogFolder;
            // The singleton's log folder is swapped for the temp one and restored in finally, even
            // if GenerateReport throws.
            report.LogFolder = logs;
            string folder = Path.Combine(logs, "report");
            string message;
            try
            {
                report.GenerateReport(folder, "labels smear", out message);
            }
            finally
            {
                report.LogFolder = savedLogFolder;
            }

            // The log file is copied unchanged into the report folder. Report.txt opens with the
            // user's description and includes the printer's cartridge status.
            Assert.Equal("status polled", File.ReadAllText(Path.Combine(folder, "LX500_StatusMon.log")));
            string text = File.ReadAllText(Path.Combine(folder, "Report.txt"));
            Assert.StartsWith("labels smear", text);
            Assert.Contains("Cartridge: Lotus", text);
            Assert.Contains(folder, message);
        }

        bool Check(string firmware, bool beta, out bool newDriver, out bool newFirmware)
        {
            // The local folder becomes a file URI, so the check reads the update files from disk.
            Settings.Default.UpdateLocation = new Uri(StubUpdates).AbsoluteUri;
            // The test assembly's location is used as the driver DLL, so its version is what the
            // folder's driver is compared against.
            Settings.Default.PrinterDriverDLL = typeof(SettingsServicesTests).Assembly.Location;
            Settings.Default.BetaUpdates = beta;
            Stub.Set("firmware", firmware);
            // A new printer is built after the firmware is set, so GetStatus reports that version.
            LX500Printer printer = new LX500Printer("LX500");
            Assert.True(printer.GetStatus(false));
            return Updates.Check(printer, false, out newDriver, out newFirmware);
        }

        [Fact]
        public void UpdateCheckFetchesOnlyWhatIsNewer()
        {
            bool newDriver, newFirmware;
            Assert.True(Check("1.8.1.0", false, out newDriver, out newFirmware));
            Assert.False(newDriver);
            Assert.False(newFirmware);
            Assert.NotEqual("LX500 Firmware Update", Stub.Get("lastjob"));

            // A newer firmware is sent to the printer as a job, which the stub records as
            // "lastjob".
            Assert.True(Check("1.8.0.3", false, out newDriver, out newFirmware));
            Assert.False(newDriver);
            Assert.True(newFirmware);
            Assert.Equal("LX500 Firmware Update", Stub.Get("lastjob"));

            // Only with beta updates on is a driver newer than the test assembly's version found.
            // Its installer is then saved at Updates.DriverInstaller.
            Assert.True(Check("1.8.1.0", true, out newDriver, out newFirmware));
            Assert.True(newDriver);
            Assert.False(newFirmware);
            Assert.StartsWith("@rem Stands in for the LX500 printer driver installer", File.ReadAllText(Updates.DriverInstaller));
        }

        [Fact]
        public void UnreachableUpdateLocationFailsTheCheck()
        {
            bool newDriver, newFirmware;
            // A folder that does not exist makes Check return false, with both out flags false.
            Settings.Default.UpdateLocation = new Uri(Path.Combine(Path.GetTempPath(), "no-such-updates/")).AbsoluteUri;
            Assert.False(Updates.Check(new LX500Printer("LX500"), false, out newDriver, out newFirmware));
            Assert.False(newDriver || newFirmware);
        }
    }
}
