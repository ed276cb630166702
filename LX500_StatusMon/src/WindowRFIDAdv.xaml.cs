/*
 * A console window for sending raw commands to the printer's RFID module and watching its replies.
 * Sent text is echoed in green and passed to SendRFIDData, while a one-second DispatcherTimer
 * polls ReadRFIDData and appends any reply in blue; both scroll the log to the end. Loading the
 * window sends "VERSION" and starts the polling, and closing it sets _fClose and stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ElreVel.Logging;
using ElreVel.PrinterLibrary;
using System.Windows.Threading;

namespace LX500_StatusMon
{
    /// <summary>
    /// Interaction logic for WindowRFIDAdv.xaml
    /// </summary>
    public partial class WindowRFIDAdv : Window
    {
        DispatcherTimer _dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        RFIDCmd _rfidCmd;
        /// <summary>
        /// Set to true by the Close button and by Window_Closing. Passed by reference to
        /// MoveToRFID, so a running move sees the change.
        /// </summary>
        bool _fClose;
        IRX500Printer _lx500;

        public WindowRFIDAdv(IRX500Printer lx500)
        {
            _dispatcherTimer.Tick += dispatcherTimer_Tick;
            // Polls once per second. Each tick reads from the printer on the UI thread.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);

            _rfidCmd = new RFIDCmd(lx500);
            _lx500 = lx500;
            _fClose = false;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SendMsg("VERSION");
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Sets the owner so the modal dialog stays above the calling window.
        /// </summary>
        public void ShowDialog(Window owner)
        {
            Owner = owner;
            this.ShowDialog();
        }
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            string rfidData = _lx500.ReadRFIDData("OK>", 3, 100);
            // An empty string means nothing was read on this tick, so nothing is appended.
            if (rfidData != "")
            {
                textBlock.Inlines.Add(new Run(rfidData) { Foreground = Brushes.Blue });
                scrollViewer.ScrollToEnd();
            }
        }

        private void SendMsg(string msg)
        {
            textBlock.Inlines.Add(new Run(msg + "\r\n") { Foreground = Brushes.Green });
            scrollViewer.ScrollToEnd();

            _lx500.SendRFIDData(msg);
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            _fClose = true;
            this.Close();
        }
        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            textBlock.Inlines.Clear();
        }
        private void buttonMoveToNext_Click(object sender, RoutedEventArgs e)
        {
            // Passing the field by ref lets MoveToRFID read _fClose as it is set while the window
            // closes, not a copy taken at the call.
            _rfidCmd.MoveToRFID(ref _fClose, true);
        }
        private void buttonLastCalibration_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(RFIDCalibrate.GetCalResultString());
        }
        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            // Empty input is ignored. Sent text is cleared from the box afterwards.
            if (textBoxCmd.Text != "")
            {
                SendMsg(textBoxCmd.Text);
                textBoxCmd.Text = "";
            }
        }
        /// <summary>
        /// Sets the flag read by MoveToRFID so an in-progress move can end once the window starts
        /// closing, and stops the polling so no later reply is taken from other callers.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _fClose = true;
            _dispatcherTimer.Stop();
        }
    }
}
