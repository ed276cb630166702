using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using ElreVel.Logging;
using ElreVel.PrinterLibrary;
using LX500_StatusMon.Properties;

namespace LX500_StatusMon
{
    /// <summary>
    /// Reads the update information of a channel from the UpdateLocation setting and fetches a
    /// newer printer driver or firmware. Each channel has a text file of Name=Value lines:
    /// DriverVersion, DriverFile, FirmwareVersion and FirmwareFile, the files lying beside it.
    /// </summary>
    internal static class Updates
    {
        /// <summary>
        /// The downloaded driver installer, started once the program has closed; null while there is none.
        /// </summary>
        internal static string DriverInstaller { get; private set; }

        /// <returns>true when the update information was read and what is newer was fetched</returns>
        public static bool CheckUpdates(ILX500Printer printer, bool alpha, bool shuttingDown, out bool newDriver, out bool newFirmware, Window owner)
        {
            bool installerRecorded = DriverInstaller != null;
            bool success = Check(printer, alpha, out newDriver, out newFirmware);

            // The installer replaces the driver the program uses, so it starts after the program exits.
            if (DriverInstaller != null && !installerRecorded)
                Application.Current.Exit += (sender, e) => Process.Start(DriverInstaller);

            if (newFirmware && !shuttingDown)
            {
                StringHandlerST myString = StringHandlerST.Instance;
                new FormMessageBox(myString.Get("FirmwareUpdated"), myString.Get("Update"), myString.Get("OK"), MessageBoxResult.OK).ShowDialog(owner);
            }
            return success;
        }

        internal static bool Check(ITorlafenPrinter printer, bool alpha, out bool newDriver, out bool newFirmware)
        {
            newDriver = false;
            newFirmware = false;
            string channel = alpha ? "alpha" : Settings.Default.BetaUpdates ? "beta" : "release";
            try
            {
                Uri location = new Uri(Settings.Default.UpdateLocation);
                using (WebClient client = new WebClient())
                {
                    Dictionary<string, string> info = new Dictionary<string, string>();
                    foreach (string line in client.DownloadString(new Uri(location, channel + ".txt")).Split('\n'))
                    {
                        int equals = line.IndexOf('=');
                        if (!line.StartsWith("#") && equals > 0)
                            info[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                    }

                    if (IsNewer(info["FirmwareVersion"], printer.FirmwareVersion))
                    {
                        TracerST.Instance.LogMsg("Sending firmware " + info["FirmwareVersion"] + " to the printer");
                        printer.PrintRawFile(Download(client, location, info["FirmwareFile"]), "LX500 Firmware Update");
                        newFirmware = true;
                    }

                    if (IsNewer(info["DriverVersion"], WindowsPrinterBridge.GetPrinterDriverVersion(Settings.Default.PrinterDriverDLL)))
                    {
                        TracerST.Instance.LogMsg("Driver " + info["DriverVersion"] + " to be installed on exit");
                        DriverInstaller = Download(client, location, info["DriverFile"]);
                        newDriver = true;
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                TracerST.Instance.LogError("Update check failed: " + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// An installed version that cannot be read ("Unknown") is not replaced.
        /// </summary>
        private static bool IsNewer(string offered, string installed)
        {
            Version installedVersion;
            return Version.TryParse(installed, out installedVersion) && new Version(offered) > installedVersion;
        }

        private static string Download(WebClient client, Uri location, string file)
        {
            string localFile = Path.Combine(Path.GetTempPath(), file);
            client.DownloadFile(new Uri(location, file), localFile);
            return localFile;
        }
    }
}
