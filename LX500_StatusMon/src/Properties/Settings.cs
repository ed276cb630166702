/*
 * Gives typed access to the program's per-user settings. Each property reads and writes the
 * settings base indexer under its own name, and returns its DefaultSettingValue until a value is
 * stored. A changed value is kept only once Save is called, as LanguagesST does after setting
 * Language. All code shares the one Default instance.
 */
using System;
using System.Configuration;
using ElreVel.Strings;

namespace LX500_StatusMon.Properties
{
    /// <summary>
    /// The program's user settings, kept per user by the settings provider.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized.
        /// </summary>
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return DefaultInstance; }
        }

        /// <summary>
        /// Each indexer key must match its property name exactly, because the settings base looks
        /// values up by that name and an unknown key fails at run time.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("LX500")]
        public string PrinterName
        {
            get { return (string)this["PrinterName"]; }
            set { this["PrinterName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool PrintRejectOnRFIDFailure
        {
            get { return (bool)this["PrintRejectOnRFIDFailure"]; }
            set { this["PrintRejectOnRFIDFailure"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("RFIDTEST00")]
        public string TestWriteData
        {
            get { return (string)this["TestWriteData"]; }
            set { this["TestWriteData"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public int RFIDNumRetries
        {
            get { return (int)this["RFIDNumRetries"]; }
            set { this["RFIDNumRetries"] = value; }
        }

        /// <summary>
        /// Example of use in RFIDCalibrate.FindPosition: with step 10 and 5 attempts, the moves are
        /// -10, +20, -30, +40, -50. The reads are taken at net offsets 0, -10, +10, -20 and +20.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("10")]
        public int RFIDHuntStepSize
        {
            get { return (int)this["RFIDHuntStepSize"]; }
            set { this["RFIDHuntStepSize"] = value; }
        }

        /// <summary>
        /// Gives the number of read-and-move rounds FindPosition makes before it gives up.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public int RFIDHuntAttempts
        {
            get { return (int)this["RFIDHuntAttempts"]; }
            set { this["RFIDHuntAttempts"] = value; }
        }

        /// <summary>
        /// Per printer name, the print counter at which the user last reset the counter.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public SerializableStringDictionary PrintCounterStart
        {
            get { return (SerializableStringDictionary)this["PrintCounterStart"]; }
            set { this["PrintCounterStart"] = value; }
        }

        /// <summary>
        /// One ordering link per region, read through properties of their own.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("https://ink.example/")]
        public string OrderInkLink_US
        {
            get { return (string)this["OrderInkLink_US"]; }
            set { this["OrderInkLink_US"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("https://ink.example/")]
        public string OrderInkLink_EU
        {
            get { return (string)this["OrderInkLink_EU"]; }
            set { this["OrderInkLink_EU"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("https://ink.example/")]
        public string OrderInkLink_AP
        {
            get { return (string)this["OrderInkLink_AP"]; }
            set { this["OrderInkLink_AP"] = value; }
        }

        /// <summary>
        /// The default parses, in TimeSpan's d.hh:mm:ss form, as seven days.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("7.00:00:00")]
        public TimeSpan UpdateCheckSpan
        {
            get { return (TimeSpan)this["UpdateCheckSpan"]; }
            set { this["UpdateCheckSpan"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool BetaUpdates
        {
            get { return (bool)this["BetaUpdates"]; }
            set { this["BetaUpdates"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShutDownAfterPrinting
        {
            get { return (bool)this["ShutDownAfterPrinting"]; }
            set { this["ShutDownAfterPrinting"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LaunchMinimizedDuringPrint
        {
            get { return (bool)this["LaunchMinimizedDuringPrint"]; }
            set { this["LaunchMinimizedDuringPrint"] = value; }
        }

        /// <summary>
        /// The chosen language (Languages, 1-based); 0 while none is chosen.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Language
        {
            get { return (int)this["Language"]; }
            set { this["Language"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2000-01-01T00:00:00")]
        public DateTime LastUpdateCheck
        {
            get { return (DateTime)this["LastUpdateCheck"]; }
            set { this["LastUpdateCheck"] = value; }
        }

        /// <summary>
        /// Where the update information of each channel lies (a folder or web address ending in /).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("http://localhost/lx500/updates/")]
        public string UpdateLocation
        {
            get { return (string)this["UpdateLocation"]; }
            set { this["UpdateLocation"] = value; }
        }

        /// <summary>
        /// Given to WindowsPrinterBridge.GetPrinterDriverVersion for the driver line of the support
        /// report.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PrinterDriverDLL
        {
            get { return (string)this["PrinterDriverDLL"]; }
            set { this["PrinterDriverDLL"] = value; }
        }
    }
}
