/*
 * Starts the status monitor: logging goes to a per-user folder, string resources are handed to
 * StringHandlerST, the startup mode is taken from the arguments, and the main window is shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using ElreVel.Logging;

namespace LX500_StatusMon
{
    public partial class App : Application
    {
        /// <summary>
        /// FirstInstall when started with the argument FirstInstall (by the installer), else Normal.
        /// </summary>
        public StartupMode ApplicationStartupMode { get; set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The folder sits under the user's roaming application data and ends with a separator.
            string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                            "ElreVel", "LX500_StatusMon", "Logs") + Path.DirectorySeparatorChar;
            TracerST.Instance.SetupTraceSource("LX500_StatusMon", logFolder, "LX500_StatusMon.log");
            TracerST.Instance.LogMsg("LX500 Status Monitor started: " + string.Join(" ", e.Args));

            StringHandlerST.Instance.ResManager = LX500_StatusMon.Properties.Resources.ResourceManager;

            // The argument is matched without regard to case, so "firstinstall" also selects
            // FirstInstall.
            ApplicationStartupMode = e.Args.Contains("FirstInstall", StringComparer.OrdinalIgnoreCase)
                ? StartupMode.FirstInstall
                : StartupMode.Normal;

            new MainWindow().Show();
        }
    }
}
