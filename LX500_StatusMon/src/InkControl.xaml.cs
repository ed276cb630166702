/*
 * Shows the current printer's ink state, or its most urgent error, in a user control. Update
 * chooses between the two pages of a tab control whose headers are hidden. The normal page rounds
 * the ink percent to a cartridge picture, builds a tooltip from the cartridge kind and shows a
 * print counter stored per printer name in the application settings. The error page shows the
 * highest-priority error's description and only the buttons that apply to it; those buttons either
 * ask the parent to switch pages through the GotoInstruction delegate or pass the user's choice to
 * the LangMonComm singleton. ChangePrinter only swaps the printer reference, so nothing changes on
 * screen until Update runs again.
 */
using ElreVel.PrinterLibrary;
using ElreVel.Logging;
using LX500_StatusMon.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LX500_StatusMon
{
    public partial class InkControl : UserControl, ITabItem
    {
        /// <summary>
        /// Shared string lookup used for every localized caption, tooltip and hyperlink text in
        /// this control.
        /// </summary>
        private StringHandlerST _myString;

        /// <summary>
        /// A LX500 printer object
        /// </summary>
        public ILX500Printer LX500 { get; private set; }

        /// <summary>
        /// Update and SetInkLevelTabDisplay check this before reading printer data; without a
        /// printer they fall back to the blank, unknown-cartridge view.
        /// </summary>
        private bool PrinterAttached
        {
            get { return LX500 != null; }
        }

        /// <summary>
        /// Replaces the reference and does nothing else; passing null is allowed and makes the next
        /// Update show the unknown-cartridge view.
        /// </summary>
        public void ChangePrinter(ILX500Printer newLX500)
        {
            LX500 = newLX500;
        }

        /// <summary>
        /// Instance of delegate for telling parents that we want to jump to the other page.
        /// </summary>
        private GotoUserInstruction _gotoInstruction;

        /// <summary>
        /// Persisted settings that hold the per-printer print counter starts and the three
        /// order-ink addresses.
        /// </summary>
        private readonly LX500_StatusMon.Properties.Settings _appSettings = LX500_StatusMon.Properties.Settings.Default;

        private readonly TracerST _trace;

        /// <summary>
        /// Instance of delegate for telling parents that we want to jump to the other page.
        /// </summary>
        internal GotoUserInstruction GotoInstruction
        {
            get { return _gotoInstruction; }
            set { _gotoInstruction = value; }
        }

        public InkControl()
        {
            _myString = StringHandlerST.Instance;
            _trace = TracerST.Instance;
            //instantiate components
            InitializeComponent();

            // Collapsing every tab item container hides the tab strip, so the tab control acts as
            // a two-page switch driven only by SelectedIndex: 0 is the ink-level page and 1 is the
            // error page.
            Style styleTab = new Style();
            styleTab.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            this.inkLevelTabControl.ItemContainerStyle = styleTab;

            // These start blank or hidden until the first Update supplies printer data.
            this.buttonCancel.Visibility = Visibility.Hidden;
            this.labelInkPercent.Content = "";
            this.inkCartridge.Source = null;
            this.labelPrintCounterValue.Content = "";
            this.labelPrintCounterTitle.Content = "";

            this.buttonResetPrintCounter.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sets button captions, tooltips and hyperlink texts from the string handler by key; the
        /// constructor does not call it, so the owner must.
        /// </summary>
        public void UpdateStrings()
        {

            // Main page buttons.
            //
            _myString.UpdateText(this.buttonCancel, "Cancel");
            _myString.UpdateText(this.buttonHandleError, "HandleError");
            _myString.UpdateText(this.buttonRetry, "Retry");
            _myString.UpdateText(this.buttonContinue, "Continue");

            // Order Ink.
            //
            this.orderInk.Header = _myString.Get("OrderInk");

            // Print Counter.
            //
            _myString.UpdateText(this.labelPrintCounterTitle, "PrintCounter");
            this.buttonResetPrintCounter.ToolTip = _myString.Get("Reset");

            // Order ink links
            //
            _myString.UpdateHyperlinkText(this.textBlockInk_URL_US, "URLAmericas"); 
            _myString.UpdateHyperlinkText(this.textBlockInk_URL_EU, "URLEUMiddleEastAfrica"); 
            _myString.UpdateHyperlinkText(this.textBlockInk_URL_AP, "URLAP"); 
        }

        /// <summary>
        /// Refresh entry point. The Cancel button is always updated first. The error page is shown
        /// only when a printer is set, its last status is valid and it reports errors; in every
        /// other case the ink-level page is shown.
        /// </summary>
        public void Update()
        {
            UpdateCancelButton();

            if (PrinterAttached && LX500.LastStatusValid && LX500.HasErrors)
            {
                ShowErrors();
            }
            else
            {
                ShowDefaultUI();
            }

        }

        /// <summary>
        /// Updates the Cancel button.
        /// </summary>
        private void UpdateCancelButton()
        {
            // Shown only while a printer is set and at least one print job is queued.
            if (!PrinterAttached || LX500.GetNumberOfPrintJobs() == 0)
                buttonCancel.Visibility = Visibility.Hidden;
            else
                buttonCancel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the default UI that would appear if there were no errors.
        /// </summary>
        private void ShowDefaultUI()
        {
            // Index 0 selects the ink-level page of the headerless tab control.
            this.inkLevelTabControl.SelectedIndex = 0;

            // ShowErrors hides the order-ink links, so they are made visible again here.
            this.orderInk.Visibility = Visibility.Visible;

            SetInkLevelTabDisplay();
        }

        /// <summary>
        /// Set up TabInkLevel display.
        /// </summary>
        private void SetInkLevelTabDisplay()
        {
            // Handle no printers first.
            //
            if (!PrinterAttached || !LX500.LastStatusValid)
            {
                // With no printer or no valid status, the cartridge picture is the unknown one and
                // is disabled, the percent is blank and the print counter is cleared.
                this.labelInkPercent.Content = "";
                this.inkCartridge.Source = new BitmapImage(new Uri("../../Images/carts/Cartridge_Unknown.png", UriKind.Relative));
                this.inkCartridge.IsEnabled = false;
                SetPrintCounter(false, false);
                return;
            }

            // set to the internal ink percent variable so we can adjust it to a valid value
            double inkPercent = LX500.InkPercent;

            // Ink cartgridge and ink percent.
            //
            CartridgeType cartType = LX500.CartridgeInstalled;
            // GetInkImage rounds inkPercent by ref to the nearest 10 and clamps it to 0..100. The
            // percent label therefore matches the picture: 47 becomes 50, and P0 of 50 / 100 shows
            // it as 50 percent.
            this.inkCartridge.Source = InkHelper.GetInkImage(cartType, ref inkPercent);

            // Re-enabled because the no-status path above disables the picture.
            this.inkCartridge.IsEnabled = true;

            //  Crate title
            //
            string cartridgeColor = "";
            string cartridgeNumber = "";
            // The first cartridge check that is true decides the tooltip. If none is true, both
            // parts stay empty and the tooltip holds only a space.
            if (LX500.IsCartridgeLotus)
            {
                cartridgeColor = _myString.Get("CartridgeColorTT");
                cartridgeNumber = "53374"; // LX500 only uses #2, so hardcoding.
            }
            else if (LX500.IsCartridgePigmentDXL)
            {
                cartridgeColor = _myString.Get("CartridgeColorTT");
                cartridgeNumber = "53430"; 
            }
            else if (LX500.IsCartridgeDXL)
            {
                cartridgeColor = _myString.Get("CartridgeColorTT");
                cartridgeNumber = "53339"; // LX500 only uses #2, so hardcoding.
            }
            else if (LX500.IsCartridgeRushmore)
            {
                cartridgeColor = _myString.Get("CartridgeColorTT");
                cartridgeNumber = "53376";
            }
            // The trailing space separates the plain color text from the bold number in the
            // tooltip.
            cartridgeColor = cartridgeColor + " ";
            TextBlock toolTip = new TextBlock();
            toolTip.Inlines.Add(new System.Windows.Documents.Run(cartridgeColor));
            toolTip.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run(cartridgeNumber)));
            this.inkCartridge.ToolTip = toolTip;

            // Ink percent.
            //
            this.labelInkPercent.Content = String.Format("{0:P0}", inkPercent / 100);

            // Print Counter.
            //
            SetPrintCounter(true, false);
        }


        /// <summary>
        /// Shows how many prints have been made since a start value stored for this printer. With
        /// fShow false, the title, value and reset button are cleared. The start is set to the
        /// printer's current total when fReset is true, when no start is stored (read as 0), or
        /// when the total has fallen below the stored start; that last case also keeps the unsigned
        /// subtraction from wrapping. Example: start 1200 and total 1250 shows 50; after a reset
        /// the start becomes 1250 and 0 is shown.
        /// </summary>
        private void SetPrintCounter(bool fShow, bool fReset)
        {
            if (!fShow)
            {
                this.labelPrintCounterTitle.Content = "";
                this.labelPrintCounterValue.Content = "";
                this.buttonResetPrintCounter.Visibility = Visibility.Hidden;
                return;
            }

            // Figure our print count.
            //
            if (fReset || GetPrintCounterStart(LX500) == 0 || (LX500.TotalPrints < GetPrintCounterStart(LX500)))
            {
                // Set our count for this printer.
                _trace.LogMsg("New start prints for counter = " + LX500.TotalPrints.ToString());
                // Saved at once, so the new start persists before the count is computed from it.
                SetPrintCounterStart(LX500, LX500.TotalPrints);
            }

            // Show the count
            this.labelPrintCounterValue.Content = (LX500.TotalPrints - GetPrintCounterStart(LX500)).ToString();
            // Show the reset button.
            _myString.UpdateText(this.labelPrintCounterTitle, "PrintCount");
            this.buttonResetPrintCounter.Visibility = Visibility.Visible;


        }

        /// <summary>
        /// Looks up the start by printer name, and a missing entry counts as 0. The dictionary is
        /// created on first use but not saved here. A stored text that is not an unsigned number
        /// makes uint.Parse throw.
        /// </summary>
        private uint GetPrintCounterStart(ILX500Printer printer)
        {
            if (_appSettings.PrintCounterStart == null)
            {
                _appSettings.PrintCounterStart = new ElreVel.Strings.SerializableStringDictionary();
            }
            String value = _appSettings.PrintCounterStart[printer.PrinterName];
            return uint.Parse(value == null ? "0" : value);
        }

        private void SetPrintCounterStart(ILX500Printer printer, uint value)
        {
            if (_appSettings.PrintCounterStart == null)
            {
                _appSettings.PrintCounterStart = new ElreVel.Strings.SerializableStringDictionary();
            }
            // Stored as text keyed by printer name, so each printer keeps its own counter.
            _appSettings.PrintCounterStart[printer.PrinterName] = value.ToString();
            // Saves the whole settings object on every change of a start value.
            _appSettings.Save();
        }

        /// <summary>
        /// Shows the detailed UI that would appear if there were errors.
        /// </summary>
        private void ShowErrors()
        {
            // Guard for a call without errors: falls back to the ink-level page instead of showing
            // an empty error page.
            if (!LX500.HasErrors)
            {
                ShowDefaultUI();
                return;
            }

            // Get tabs set up.
            //
            this.inkLevelTabControl.SelectedIndex = 1;

            // Retry and Continue appear only for errors that the printer library classes as RFID
            // errors. Those buttons answer a pending RFID programming wait in LangMonComm.
            if (LX500Printer.IsRFIDError(LX500.ShowErrorWithPriority()))
            {
                buttonContinue.Visibility = Visibility.Visible;
                buttonRetry.Visibility = Visibility.Visible;
            }
            else
            {
                buttonContinue.Visibility = Visibility.Hidden;
                buttonRetry.Visibility = Visibility.Hidden;
            }

            // Hidden here and shown again by ShowDefaultUI.
            this.orderInk.Visibility = Visibility.Hidden;

            // The ordering of these errors matter.
            //
            string title = "";
            string description = "";
            LX500Error curError = LX500.ShowErrorWithPriority();
            // Fills title and description by ref from the error value; both start empty in case
            // the helper sets neither.
            ErrorHelper.GetDetails(curError, ref title, ref description);

            this.textBlockErrorDescription.Text = description;

            // The handle-error button appears only for ink-low, missing-cartridge and alignment
            // errors. Its caption prefers a cartridge change over alignment, the same order that
            // buttonHandleError_Click uses to choose the page. If neither condition holds, the
            // caption keeps its earlier text.
            switch (curError)
            {
                case LX500Error.InkLow:
                case LX500Error.NoCartridge:
                case LX500Error.AlignmentNeeded:
                    this.buttonHandleError.Visibility = Visibility.Visible;
                    if (!LX500.IsCartridgeInstalled || LX500.InkLowError)
                    {
                        this.buttonHandleError.Content = StringHandlerST.Instance.Get("ChangeCartridge");
                    }
                    else if (LX500.IsAlignmentNeeded)
                    {
                        this.buttonHandleError.Content = StringHandlerST.Instance.Get("AlignPrinthead");
                    }
                    break;
                default:
                    this.buttonHandleError.Visibility = Visibility.Hidden;
                    break;
            }
        }

        bool ITabItem.AllowErrorHandling()
        {
            return true;
        }

        //Launch Ink order link
        private void Hyperlink_RequestNavigate_US(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Passes the configured order address for this region to Process.Start and marks the
            // event handled, so the hyperlink does no navigation of its own. The EU and AP
            // handlers below do the same with their own settings.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_appSettings.OrderInkLink_US));
            e.Handled = true;
        }
        private void Hyperlink_RequestNavigate_EU(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_appSettings.OrderInkLink_EU));
            e.Handled = true;
        }
        private void Hyperlink_RequestNavigate_AP(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_appSettings.OrderInkLink_AP));
            e.Handled = true;
        }

        /// <summary>
        /// Checks in the same order as ShowErrors. The parent must have set GotoInstruction,
        /// because the delegate is called with no null check.
        /// </summary>
        private void buttonHandleError_Click(object sender, RoutedEventArgs e)
        {
            if (LX500.InkLowError || !LX500.IsCartridgeInstalled)
            {
                _gotoInstruction(UserInstruction.ChangeCartridge);
            }
            else if (LX500.IsAlignmentNeeded)
            {
                _gotoInstruction(UserInstruction.Align);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Spawn a prompt window.
            //
            FormMessageBox formMessageBox;
            // Confirmation dialog with OK and Cancel; closing it any other way does not cancel the
            // jobs.
            formMessageBox = new FormMessageBox(_myString.Get("CancelAllPrintJobs"),
                _myString.Get("CancelAllPrintJobsTitle"),
                _myString.Get("OK"),
                MessageBoxResult.OK,
                _myString.Get("Cancel"),
                MessageBoxResult.Cancel);
            MessageBoxResult answer = formMessageBox.ShowDialog(Window.GetWindow(this));

            if (answer == MessageBoxResult.OK)
            {
                _trace.LogMsg("User clicked cancel all print jobs.");
                LX500.CancelAllPrintJobs();
                // Also releases a pending RFID wait in LangMonComm with a Cancel answer; it does
                // nothing if no wait is pending.
                LangMonComm.Instance().CancelHandler();
            }

            // Shown whenever the printer still reports errors, whether or not the user confirmed
            // the cancel.
            if (LX500.HasErrors)
            {
                // Just let them know, they have a power cycle to do.
                FormMessageBox dialog = new FormMessageBox(_myString.Get("RepowerClearPrintJobs"),
                    _myString.Get("CancelAllPrintJobsTitle"),
                    _myString.Get("OK"),
                    MessageBoxResult.OK);
                dialog.ShowDialog(Window.GetWindow(this));
            }
        }

        private void buttonResetPrintCounter_Click(object sender, RoutedEventArgs e)
        {
            _trace.LogMsg("Reset Print Counter clicked.");
            // Forcing a reset stores the current total as the start, so the counter shows 0.
            SetPrintCounter(true, true);
        }

        private void buttonRetry_Click(object sender, RoutedEventArgs e)
        {
            // Acts only while LangMonComm is waiting for an answer to an RFID error; a Retry
            // answer makes it try the tag again.
            LangMonComm.Instance().RetryHandler();
        }

        private void buttonContinue_Click(object sender, RoutedEventArgs e)
        {
            // Same rule as Retry; a Continue answer ends that RFID attempt and tells the driver to
            // go on.
            LangMonComm.Instance().ContinueHandler();
        }
    }

    public static class InkHelper
    {
        /// <summary>
        /// Rounds the percent half up to a multiple of ten by adding 5 and truncating: 47 becomes
        /// 5.2, then 5, then 50, and 44 becomes 40. The result is then clamped to 0..100 and
        /// written back through ref. For negative input the cast truncates toward zero, so -7 gives
        /// -0.2, which becomes 0, and 105 gives 110, which is clamped to 100.
        /// </summary>
        public static BitmapImage GetInkImage(CartridgeType cartType, ref double inkPercent)
        {
            inkPercent = (int)((inkPercent + 5.0) / 10.0) * 10;
            if (inkPercent > 100)
            {
                inkPercent = 100;
            }
            else if (inkPercent < 0)
            {
                inkPercent = 0;
            }
            string uri;
            // Known cartridge kinds use one picture per ten-percent step, named after the rounded
            // value (Color_0 to Color_100). No cartridge, or an unrecognized kind, gets the
            // question-mark picture.
            if (cartType == CartridgeType.None)
            {
                uri = "../../Images/carts/CartridgeQuestion.png";
            }
            else if (cartType == CartridgeType.Lotus ||
                    cartType == CartridgeType.PigmentDXL ||
                    cartType == CartridgeType.DXL ||
                    cartType == CartridgeType.Rushmore)
            {
                uri = "../../Images/carts/Color_" + inkPercent.ToString() + ".png";
            }
            else
            {
                uri = "../../Images/carts/CartridgeQuestion.png";
            }

            // Any exception while building the image is swallowed and null is returned, which
            // leaves the image control empty.
            try
            {
                return new BitmapImage(new Uri(uri, UriKind.Relative));
            }
            catch
            {

            }
            return null;
        }
    }
}
