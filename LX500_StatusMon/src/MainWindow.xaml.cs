/*
 * Builds the main window around one printer object, created from the saved printer name, which
 * every tab shares. Each tab is handed that printer and then kept in _tabs, which both string
 * refreshes and the error handler work from. The RFID tab and the driver communication are set up
 * only when the printer reports RFID. A two-second timer rereads the status, shows it on the tabs,
 * and can close the window once the print jobs that were queued at start are done. Closing stops
 * the timer first and shuts the RFID communication down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ElreVel.Logging;
using ElreVel.PrinterLibrary;
using LX500_StatusMon.Properties;

namespace LX500_StatusMon
{
    /// <summary>
    /// Hosts the tabs, owns the printer and polls its status.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly TracerST _trace = TracerST.Instance;
        private readonly Settings _appSettings = Settings.Default;
        private readonly LX500Printer _lx500;
        /// <summary>
        /// Tabs that get string refreshes and are passed to the error handler. The RFID tab is
        /// added only for printers with RFID.
        /// </summary>
        private readonly List<ITabItem> _tabs;
        private readonly ErrorHandlerController _errorHandler;
        private readonly DispatcherTimer _statusTimer;
        /// <summary>
        /// Set once, at start. It gates both starting minimized and the automatic close, so neither
        /// happens when the queue was empty at start.
        /// </summary>
        private readonly bool _fJobsAtStart;

        public MainWindow()
        {
            InitializeComponent();

            _lx500 = new LX500Printer(_appSettings.PrinterName);
            // The status is read once before the tabs get the printer, so HasRFID and the tabs'
            // first view work from a read status.
            _lx500.GetStatus(false);
            _tabs = new List<ITabItem> { inkControl, cartridgeControl, costControl, settingsControl };
            inkControl.ChangePrinter(_lx500);
            cartridgeControl.ChangePrinter(_lx500);
            costControl.ChangePrinter(_lx500);
            settingsControl.ChangePrinter(_lx500);
            // Without RFID the tab is hidden and left out of _tabs, so it gets no string or error
            // updates.
            if (_lx500.HasRFID)
            {
                _tabs.Add(rfidControl);
                rfidControl.ChangePrinter(_lx500);
                // Start returns only once the driver's pipes are set up.
                Task.Run(() => LangMonComm.Instance().Start(_lx500.PrinterName));
            }
            else
            {
                tabRFID.Visibility = Visibility.Collapsed;
            }
            // The handler gets the tab list as it stands here, so it has to be built after the
            // RFID tab may have been added.
            _errorHandler = new ErrorHandlerController(_tabs);

            inkControl.GotoInstruction = GotoInstruction;
            // The handler is set before SetInitialLanguage so a language change raised there
            // reaches UpdateStrings. UpdateStrings is called afterwards in any case.
            settingsControl.LanguageChanged = UpdateStrings;
            settingsControl.SetInitialLanguage();
            UpdateStrings();

            _fJobsAtStart = _lx500.IsJobsInQueue();
            if (_appSettings.LaunchMinimizedDuringPrint && _fJobsAtStart)
                WindowState = WindowState.Minimized;

            UpdateStatus();
            // After an install, the cartridge tab is selected and its first-time setup starts
            // before the timer begins polling.
            if (((App)Application.Current).ApplicationStartupMode == StartupMode.FirstInstall)
            {
                tabControl.SelectedItem = tabCartridge;
                cartridgeControl.FirstTimeInstall();
            }

            // A DispatcherTimer ticks on the UI thread, so the handler can update controls
            // directly.
            _statusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            _statusTimer.Tick += (sender, e) =>
            {
                _lx500.GetStatus(false);
                UpdateStatus();
                // Example: the program starts with two jobs queued and ShutDownAfterPrinting is
                // on. The first tick that finds the queue empty closes the window. If the queue
                // was empty at start, this never fires.
                if (_appSettings.ShutDownAfterPrinting && _fJobsAtStart && !_lx500.IsJobsInQueue())
                {
                    _trace.LogMsg("Print jobs done - closing.");
                    Close();
                }
            };
            _statusTimer.Start();
        }

        private void UpdateStrings()
        {
            StringHandlerST myString = StringHandlerST.Instance;
            tabInk.Header = myString.Get("TabInk");
            tabCartridge.Header = myString.Get("TabCartridge");
            tabCost.Header = myString.Get("TabCost");
            tabRFID.Header = myString.Get("TabRFID");
            tabSettings.Header = myString.Get("TabSettings");
            // The RFID header is set even when that tab is hidden, but only the tabs in _tabs
            // refresh their own strings.
            foreach (ITabItem tab in _tabs)
                tab.UpdateStrings();
        }

        /// <summary>
        /// Shows the last status on the tabs and lets ProcessError choose the error tab.
        /// </summary>
        private void UpdateStatus()
        {
            // The RFID error is copied into the printer first, because ShowErrorWithPriority
            // chooses among the printer's errors.
            _lx500.RFIDSubsystemError = LangMonComm.Instance().RFIDSubsystemError;
            LX500Error error = _lx500.ShowErrorWithPriority();
            inkControl.Update();
            settingsControl.Update();
            costControl.UpdateUI(error);

            bool fActivateErrorTab = false;
            bool fDisableTabs = false;
            // Both flags start false, so ProcessError only has to set the ones that apply.
            _errorHandler.ProcessError(error, ref fActivateErrorTab, ref fDisableTabs);
            if (fActivateErrorTab)
                tabControl.SelectedItem = tabInk;
            // The cartridge tab stays usable: the error page sends the user there, and a running
            // procedure must be able to finish.
            tabCost.IsEnabled = !fDisableTabs;
            tabRFID.IsEnabled = !fDisableTabs;
            tabSettings.IsEnabled = !fDisableTabs;
        }

        /// <summary>
        /// Starts the asked procedure on the cartridge tab as its button would.
        /// </summary>
        private void GotoInstruction(UserInstruction instruction)
        {
            tabControl.SelectedItem = tabCartridge;
            Button button = instruction == UserInstruction.ChangeCartridge
                ? cartridgeControl.buttonChangeCartridge
                : cartridgeControl.buttonAlignPrinthead;
            // Raising ClickEvent runs the button's click handlers as a user click would.
            button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The timer is stopped first so no tick reads the printer while the window closes.
            _statusTimer.Stop();
            if (!settingsControl.ClosingAppForUpdates)
                settingsControl.CheckForUpdates(true, false, false);
            // Shutdown is called only when Start was, which happens for RFID printers only.
            if (_lx500.HasRFID)
                LangMonComm.Instance().Shutdown();
        }
    }
}
