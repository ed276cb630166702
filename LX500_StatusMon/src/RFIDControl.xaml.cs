/*
 * Hosts the RFID tab of the status monitor. It reads and sets the printer's antenna power, runs
 * continuous read, batch read and write tests, calibrates, and advances paper, all against the
 * assigned printer, and shows tag results in a grid bound to RFIDData. Printer commands go through
 * a lazily created RFIDCmd that ChangePrinter discards, so it is rebuilt for the new printer. Each
 * test clears the grid, disables the start buttons and loops on a worker task, posting grid
 * updates back through the dispatcher until Stop sets a shared flag; that flag is also passed by
 * reference to the paper-move calls. Calibration disables the action buttons, including Stop, for
 * its whole run and reports its stage through a callback.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ElreVel;
using ElreVel.Logging;
using ElreVel.PrinterLibrary;

namespace LX500_StatusMon
{
    /// <summary>
    /// Interaction logic for RFIDControl.xaml
    /// </summary>
    public partial class RFIDControl: UserControl , ITabItem
    {
        private readonly TracerST _trace;
        private StringHandlerST _myString;
        private RFIDCmd _rfidCommand;
        /// <summary>
        /// Stop request shared between the UI thread and the test loops: Stop sets it, each test
        /// click clears it before starting, and loops check it at the top of every pass and hand it
        /// by reference to MoveToRFID.
        /// </summary>
        private bool _fStopOperation;

        /// <summary>
        /// Observable collection of RFID Tags for data grid binding
        /// </summary>
        public ObservableCollection<RFIDTag> RFIDData { get; private set; }

        /// <summary>
        /// Built on first access from whatever LX500 holds at that moment, then reused for later
        /// commands.
        /// </summary>
        private RFIDCmd RFIDCommand
        {
            get { return _rfidCommand ?? (_rfidCommand = new RFIDCmd(LX500)); }
        }

        public RFIDControl()
        {
            _trace = TracerST.Instance;
            _myString = StringHandlerST.Instance;
            InitializeComponent();

            // Bounds the power box to RFIDCmd's dB range before any printer value is loaded into
            // it.
            textBoxPower.MinValue = RFIDCmd.MinPowerDB;
            textBoxPower.MaxValue = RFIDCmd.MaxPowerDB;

            _fStopOperation = false;
            RFIDData = new ObservableCollection<RFIDTag>();
        }

        /// <summary>
        /// The printer used by this control
        /// </summary>
        public IRX500Printer LX500 { get; private set; }

        private bool PrinterAttached
        {
            get { return LX500 != null; }
        }

        /// <summary>
        /// Changes the printer assigned to this control tab
        /// </summary>
        /// <param name="newLX500">The new printer</param>
        public void ChangePrinter(IRX500Printer newLX500)
        {
            LX500 = newLX500;
            // Dropping the cached command object makes the next RFIDCommand access build one for
            // the new printer.
            _rfidCommand = null;
        }

        /// <summary>
        /// Updates the UI strings with the correct language
        /// </summary>
        public void UpdateStrings()
        {
            textBlockdB.Text = _myString.Get("RFIDdB");
            textBlockAntennaPower.Text = _myString.Get("RFIDAntennaPower");
            textBlockBatchReadingTest.Text = _myString.Get("RFIDBatchReadingTest");
            _myString.UpdateText(buttonReadingTest, "RFIDReadingTest");
            _myString.UpdateText(buttonWritingTest, "RFIDWritingTest");
            _myString.UpdateText(buttonStopTest, "RFIDStopTest");
            _myString.UpdateText(buttonSetPower, "Set");
            _myString.UpdateText(buttonPrintAndEncode, "RFIDPrintAndEncode");
            _myString.UpdateText(buttonCalibrateRFID, "RFIDCalibrate");
            _myString.UpdateText(buttonMoveToNextTag, "RFIDMoveToNextTag");

            // Headers are assigned by column position, so reordering the grid columns in XAML
            // would attach the wrong captions.
            dataGrid.Columns[0].Header = _myString.Get("RFIDData");
            dataGrid.Columns[1].Header = _myString.Get("RFIDASCIIValue");
            dataGrid.Columns[2].Header = _myString.Get("RFIDResult");
            dataGrid.Columns[3].Header = _myString.Get("RFIDReadPercent");
        }

        bool ITabItem.AllowErrorHandling()
        {
            return true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire while the tab is hidden or inside the designer; only a visible,
            // running control queries the printer.
            if (IsVisible && !DesignerProperties.GetIsInDesignMode(this))
            {
                InitTabSettings();
            }
        }

        /// <summary>
        /// Updates this tab when made visible
        /// </summary>
        private void InitTabSettings()
        {
            _trace.LogMsg("RFID Init Tab Settings");
            // The buttons and grid are enabled only if the antenna power could be read, so a
            // printer that does not answer leaves the tab inert.
            bool fSuccess = UpdateAntennaStrength();
            EnableAll(fSuccess);

            textProgressBar.Text = "";
        }

        private bool UpdateAntennaStrength()
        {
            _trace.LogMsg("UpdateAntennaStrength");
            bool fSuccess = false;
            int power = 0;
            // The box is updated only when the printer reports its power; otherwise it keeps its
            // previous value and false is returned.
            if (RFIDCommand.GetAntennaStrength(ref power) && (textBoxPower.MinValue >= RFIDCmd.MinPowerDB) && (textBoxPower.MaxValue <= RFIDCmd.MaxPowerDB))
            {
                textBoxPower.Value = power;
                fSuccess = true;
            }
            return fSuccess;
        }

        private void DisplayReadResults(ArrayList tagsRead, bool fAppend = true)
        {
            // An empty read adds a "No Data" row, counted as a successful attempt, and skips the
            // matching below.
            if (tagsRead.Count == 0)
            {
                RFIDTag entry = new RFIDTag {RFIDData = @"No Data"};
                entry.IncrementReadAttempt(true);
                RFIDData.Add(entry);
                return;
            }

            // Work on a copy because matched entries are removed from it, which leaves the
            // caller's list untouched.
            ArrayList copyTags = (ArrayList)tagsRead.Clone();

            if (!fAppend)
            {
                // When not appending, each existing row records a hit or a miss depending on
                // whether its data appears in this read, and hits are removed from the copy so
                // that only unseen tags get new rows.
                foreach (RFIDTag tag in RFIDData)
                {
                    bool fFound = false;
                    if (copyTags.Contains(tag.RFIDData))
                    {
                        fFound = true;
                        copyTags.Remove(tag.RFIDData);
                    }

                    tag.IncrementReadAttempt(fFound);
                }
            }

            string workString = "";
            foreach (string tag in copyTags)
            {
                string subString = tag;
                if (tag.StartsWith("H"))
                {
                    subString = tag.Remove(0, 1);
                }
                workString += subString + "  ";
                RFIDData.Add(new RFIDTag(workString));
            }
        }

        /// <summary>
        /// Enables or disables all buttons
        /// </summary>
        /// <param name="fEnable">Enable (true) or disable (false)</param>
        private void EnableAll(bool fEnable)
        {
            buttonBatchReadingTest.IsEnabled = fEnable;
            buttonReadingTest.IsEnabled = fEnable;
            buttonWritingTest.IsEnabled = fEnable;
            buttonStopTest.IsEnabled = fEnable;
            buttonSetPower.IsEnabled = fEnable;
            buttonPrintAndEncode.IsEnabled = fEnable;
            buttonCalibrateRFID.IsEnabled = fEnable;
            buttonMoveToNextTag.IsEnabled = fEnable;
            dataGrid.IsEnabled = fEnable;
        }

        private async void buttonReadingTest_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the flag first means a Stop pressed during an earlier test does not end
            // this one immediately.
            _fStopOperation = false;
            SetButtonsForTest(true);

            await Task.Run(() =>
                {
                    _trace.LogMsg("RFIDControl: Starting read test");

                    // Status is queried before PaperIsAtRFID is checked, so the move decision uses
                    // the printer's current reply.
                    LX500.GetStatus(false, true);
                    if (!LX500.PaperIsAtRFID)
                    {
                        // The paper is moved to the RFID position once, before the loop; the read
                        // test then reads the same tag position on every pass.
                        RFIDCommand.MoveToRFID(ref _fStopOperation, false);
                    }

                    for (;;)
                    {
                        if (_fStopOperation)
                        {
                            break;
                        }

                        ArrayList tags = RFIDCommand.ReadTags(Segment.EPC);
                        _trace.LogMsg("RFIDControl: Read " + tags.Count.ToString() + " Tags");
                        // An empty read becomes a single "No data" entry, which then either
                        // matches an existing "No data" row or adds one.
                        if (tags.Count == 0)
                        {
                            tags.Add("No data");
                        }
                        else
                        {
                            for (int i = 0; i < tags.Count; i++)
                            {
                                // Normalizing makes the strings comparable with the values already
                                // stored in the rows.
                                tags[i] = RFIDCmd.NormalizeString((string) tags[i]);
                            }
                        }

                        // Grid rows belong to the UI thread, so matching and adding run through
                        // the dispatcher. Example: rows A and B with a read of B and C give A a
                        // missed attempt and B a hit, and add a new row C.
                        Application.Current.Dispatcher.Invoke(() =>
                            {
                                foreach (RFIDTag tag in RFIDData)
                                {
                                    bool fFound = false;
                                    if (tags.Contains(tag.RFIDData))
                                    {
                                        fFound = true;
                                        tags.Remove(tag.RFIDData);
                                    }

                                    tag.IncrementReadAttempt(fFound);
                                }

                                foreach (string tag1 in tags)
                                {
                                    RFIDData.Add(new RFIDTag(tag1));
                                }
                            });
                        // The stop flag is checked only once per pass, so Stop takes effect after
                        // the current read and this half-second pause.
                        Thread.Sleep(500);
                    }

                });

            // After the await this runs on the UI thread again, re-enabling the start buttons once
            // the loop has ended.
            SetButtonsForTest(false);
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            RFIDData.Clear();
        }

        /// <summary>
        /// Only the three start buttons are toggled, leaving Stop usable so the running loop can be
        /// ended; starting also clears earlier results.
        /// </summary>
        private void SetButtonsForTest(bool fStarting)
        {
            if (fStarting)
            {
                RFIDData.Clear();
                buttonBatchReadingTest.IsEnabled = false;
                buttonReadingTest.IsEnabled = false;
                buttonWritingTest.IsEnabled = false;
            }
            else
            {
                buttonBatchReadingTest.IsEnabled = true;
                buttonReadingTest.IsEnabled = true;
                buttonWritingTest.IsEnabled = true;
            }
        }

        /// <summary>
        /// Unlike SetButtonsForTest, this disables Stop, Delete and the power controls as well, for
        /// calibration, which cannot be stopped from here.
        /// </summary>
        private void SetButtonsForOperation(bool fStarting)
        {
            bool fIsEnabled = !fStarting;
            buttonBatchReadingTest.IsEnabled = fIsEnabled;
            buttonReadingTest.IsEnabled = fIsEnabled;
            buttonWritingTest.IsEnabled = fIsEnabled;
            buttonStopTest.IsEnabled = fIsEnabled;
            buttonDelete.IsEnabled = fIsEnabled;
            buttonPrintAndEncode.IsEnabled = fIsEnabled;
            buttonCalibrateRFID.IsEnabled = fIsEnabled;
            buttonMoveToNextTag.IsEnabled = fIsEnabled;
            buttonSetPower.IsEnabled = fIsEnabled;
            textBoxPower.IsEnabled = fIsEnabled;
        }

        private async void buttonBatchReadingTest_Click(object sender, RoutedEventArgs e)
        {
            _fStopOperation = false;
            SetButtonsForTest(true);

            await Task.Run(() =>
                {
                    _trace.LogMsg("RFIDControl: Starting Batch Run Test");

                    // The present mode is saved and switched so each label is presented, then
                    // restored after the loop exits through Stop.
                    PresentMode savedMode = LX500.PresentMode;
                    LX500.SetPresentMode(PresentMode.PresentBetweenEveryLabel);
                    LX500.GetStatus(false, true);

                    if (!LX500.PaperIsAtRFID)
                    {
                        RFIDCommand.MoveToRFID(ref _fStopOperation, false);
                    }

                    for (;;)
                    {
                        if (_fStopOperation)
                        {
                            break;
                        }

                        ArrayList tags = RFIDCommand.ReadTags(Segment.EPC);
                        _trace.LogMsg("RFIDControl: Read " + tags.Count.ToString() + " tags");

                        // Each pass adds one row holding every tag seen, normalized and joined
                        // with two spaces; tags X and Y become "X  Y  ". An empty read adds a "No
                        // Data" row counted as a success, and the return leaves only this
                        // dispatched action, so the paper still advances below.
                        Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (tags.Count == 0)
                                {
                                    RFIDTag entry = new RFIDTag {RFIDData = @"No Data"};
                                    entry.IncrementReadAttempt(true);
                                    RFIDData.Add(entry);
                                    return;
                                }

                                string tagString = "";
                                foreach (string tag in tags)
                                {
                                    tagString += RFIDCmd.NormalizeString(tag) + "  ";
                                }

                                RFIDData.Add(new RFIDTag(tagString));
                            });

                        // Advances to the next tag after each read, passing the stop flag so that
                        // a Stop click can reach the move as well.
                        RFIDCommand.MoveToRFID(ref _fStopOperation, true);
                        Thread.Sleep(1000); // pause for reader and eject time
                    }

                    LX500.SetPresentMode(savedMode);

                });
            SetButtonsForTest(false);
        }

        private void buttonStopTest_Click(object sender, RoutedEventArgs e)
        {
            _fStopOperation = true;
        }

        private async void buttonWritingTest_Click(object sender, RoutedEventArgs e)
        {
            _fStopOperation = false;
            SetButtonsForTest(true);

            await Task.Run(() =>
                {
                    // Counts passes, 0 for the first tag, 1 for the next and so on; it is handed
                    // to WriteTestTag and incremented after each pass.
                    int sku = 0;
                    _trace.LogMsg("RFIDControl: Starting Write Test");

                    LX500.GetStatus(false, true);
                    if (!LX500.PaperIsAtRFID)
                    {
                        RFIDCommand.MoveToRFID(ref _fStopOperation, false);
                    }

                    for (;;)
                    {
                        if (_fStopOperation)
                        {
                            break;
                        }
                        ArrayList tagsRead = new ArrayList();
                        // WriteTestTag reports success and fills tagsRead with the data it read
                        // back.
                        bool fSuccess = RFIDCommand.WriteTestTag(sku, ref tagsRead);

                        Application.Current.Dispatcher.Invoke(() =>
                            {
                                // can't blindly use the tag being written because read back could fail and data read back would be old tag
                                if (fSuccess)
                                {
                                    // A successful write with nothing read back adds no row.
                                    if (tagsRead.Count > 0)
                                    {
                                        RFIDData.Add(new RFIDTag(RFIDCmd.NormalizeString((string) tagsRead[0])));
                                    }
                                }
                                else
                                {
                                    RFIDData.Add(new RFIDTag("Write Failed"));
                                }

                                // Selecting the last row and scrolling to it keeps the newest
                                // result in view.
                                dataGrid.SelectedIndex = RFIDData.Count - 1;
                                dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                            });
                        Thread.Sleep(500);
                        sku++;
                    }

                });
            SetButtonsForTest(false);
        }

        private void buttonSetPower_Click(object sender, RoutedEventArgs e)
        {
            // Sends the box's current value straight to the printer.
            RFIDCommand.SetAntennaStrength(textBoxPower.Value);
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            UpdateAntennaStrength();
        }

        /// <summary>
        /// Maps each calibration stage to its localized label; Complete, like any state not listed,
        /// leaves the label empty.
        /// </summary>
        private void CalibrationStateChange(RFIDCalibrate.CalibrateState state)
        {
            string strState = "";
            switch (state)
            {
                case RFIDCalibrate.CalibrateState.CalibrateInitial:
                    strState = _myString.Get("RFIDCalibrating");
                    break;
                case RFIDCalibrate.CalibrateState.CalibratePosition:
                    strState = _myString.Get("RFIDCalibratingRFIDPosition");
                    break;
                case RFIDCalibrate.CalibrateState.CalibrateAntennaStrength:
                    strState = _myString.Get("RFIDCalibratingAntennaStrength");
                    break;
                case RFIDCalibrate.CalibrateState.CalibrateVerifyRead:
                    strState = _myString.Get("RFIDCalibratingVerifyRead");
                    break;
                case RFIDCalibrate.CalibrateState.CalibrateVerifyWrite:
                    strState = _myString.Get("RFIDCalibratingVerifyWrite");
                    break;
                case RFIDCalibrate.CalibrateState.CalibrateComplete:
                    strState = "";
                    break;
            }

            // The update is marshalled to the UI thread because the callback can be raised while
            // Calibrate runs on the worker task.
            Application.Current.Dispatcher.Invoke(() =>
                {
                    textProgressBar.Text = strState;
                });
        }

        private async void buttonCalibrateRFID_Click(object sender, RoutedEventArgs e)
        {
            // The action buttons stay disabled until the run ends, because nothing can interrupt
            // Calibrate once it starts.
            SetButtonsForOperation(true);
            progressBar.IsIndeterminate = true;
            bool fCalibrateSuccess = false;

            RFIDCalibrate calibrate = new RFIDCalibrate(LX500);

            // Stage changes reach CalibrationStateChange, which updates the text on the progress
            // bar.
            calibrate.CalibrateStateChange = CalibrationStateChange;

            await Task.Run(() =>
                {
                    // The whole run, including a one-second pause before and after, happens off
                    // the UI thread, so the indeterminate bar keeps animating.
                    Thread.Sleep(1000);
                    fCalibrateSuccess = calibrate.Calibrate();
                    Thread.Sleep(1000);
                });

            // The power box is reloaded after every run, whether it succeeded or not, so it shows
            // the strength the printer now reports.
            UpdateAntennaStrength();
            textProgressBar.Text = "";
            progressBar.IsIndeterminate = false;

            if (fCalibrateSuccess)
            {
                // Only a successful calibration shows its result summary; a failure just clears
                // the progress display and re-enables the buttons.
                MessageBox.Show(RFIDCalibrate.GetCalResultString());
            }

            SetButtonsForOperation(false);
        }

        private void buttonMoveToNextTag_Click(object sender, RoutedEventArgs e)
        {
            // Uses its own flag, so this single move is independent of the shared stop flag used
            // by the tests.
            bool fStopOperation = false;
            RFIDCommand.MoveToRFID(ref fStopOperation, true);
        }

        /// <summary>
        /// Occurs when you click the advanced button on the rfid tab
        /// </summary>
        private void buttonInfo_Click(object sender, RoutedEventArgs e)
        {
            // Modal dialog for the current printer, owned by the window that hosts this control.
            WindowRFIDAdv win = new WindowRFIDAdv(LX500);
            win.ShowDialog(Window.GetWindow(this));
        }

        /// <summary>
        /// Occurs when we click the encode rfid tag test button
        /// </summary>
        private void buttonPrintAndEncode_Click(object sender, RoutedEventArgs e)
        {
            WindowTestRFIDPrinting win = new WindowTestRFIDPrinting(LX500);
            win.ShowDialog(Window.GetWindow(this));
        }
    }
}
