/*
 * Shows cartridge cost figures for the selected printer and lets the user enter the price of a
 * cartridge. ChangePrinter must run before any refresh, because UpdateUI and Recalculate read
 * _lx500 directly. UpdateUI(LX500Error) reloads the shared _printStats from the printer and
 * redraws the labels. Recalculate saves those statistics and turns the last print into a per-label
 * estimate. The cost text box writes valid entries into _printStats.CostPerCart, while printing
 * and saving both render this control to a bitmap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using Microsoft.Win32;
using ElreVel.Logging;
using ElreVel.PrinterLibrary;
using ElreVel.PrinterLibrary.Statistics;

namespace LX500_StatusMon
{
    public partial class CostControl : UserControl, ITabItem
    {
        // Access to string table.
        private readonly StringHandlerST _myString;
        /// <summary>
        /// _previousCartType holds the cartridge type last shown; it starts at its type's default,
        /// so the cost box stays blank until a refresh reports a different type.
        /// </summary>
        private readonly TracerST _trace;
        private ILX500Printer _lx500;
        private readonly PrinterStatistics _printStats;
        private CartridgeType _previousCartType;
        /// <summary>
        /// Counts how many times in a row bad text was replaced, so the reverting TextChanged
        /// handler cannot keep re-triggering itself.
        /// </summary>
        private int _numConsecutiveReverts;

        public CostControl()
        {
            _myString = StringHandlerST.Instance;
            _trace = TracerST.Instance;
            _printStats = new PrinterStatistics();

            InitializeComponent();
            numericCartCost.Text = "";
        }

        public void ChangePrinter(ILX500Printer newLX500)
        {
            _lx500 = newLX500;
        }

        private void UpdateUI(bool fUpdateStats)
        {
            // If the cart type has changed (intentionally or not) through a scan to the printer we need to reset the cart cost display.
            // If this is the case, we only reset the display and change the variable if it's a legitimate value, otherwise we reset the
            // actual display and settings values as well (resetting CostPerCart).
            if (_previousCartType != _printStats.CartridgeType)
            {
                // Values of 1000 or more, or below zero, are reset to the default; for example
                // 1000 would appear as "1000.00", which the text box pattern rejects because it
                // allows at most three integer digits.
                if ((_printStats.CostPerCart >= 1000) || (_printStats.CostPerCart < 0))
                {
                    _trace.LogMsg(string.Format("Resetting CostPerCart back to its default value {0} due to being out of range.", _printStats.CostPerCartInitialDefault));
                    _printStats.CostPerCart = _printStats.CostPerCartInitialDefault;
                }
                // Formatted with the current culture, so the decimal separator matches the one the
                // TextChanged pattern expects; 12.5 shows as "12.50".
                numericCartCost.Text = string.Format("{0:0.00}", _printStats.CostPerCart);
                _previousCartType = _printStats.CartridgeType;
            }
            // Needs _lx500 to be set, so ChangePrinter must have been called first.
            labelTotalPrintCount.Content = _lx500.TotalPrints.ToString();
            LastPrintedFileTextBlock.Text = _myString.Get("File") + " " + _printStats.LastPrintFileName;
            labelTotalLabelsInLastJob.Content = new TextBlock(new Run(_myString.Get("TotalLabelsInLastJob") + " " + _printStats.TotalLabelsInLastJob));
        }

        void ITabItem.UpdateStrings()
        {
            // Rebuilds every caption from the string table after a language change, then redraws
            // the statistic labels with the new words.
            labelPerCart.Content = new TextBlock(new Run("/ " + _myString.Get("Cart")));
            groupBoxCartridgeCost.Header = _myString.Get("CartridgeCost");
            LabelNoteTextBlock.Text = _myString.Get("EstimateNote");
            _myString.UpdateText(labelCopyright, "Copyright");
            _myString.UpdateText(labelTotalPrints, "TotalPrints");
            saveReport.ToolTip = _myString.Get("SaveReport");
            printQuote.ToolTip = _myString.Get("PrintQuote");
            UpdateUI(false);
        }

        bool ITabItem.AllowErrorHandling()
        {
            return true;
        }

        public void UpdateUI(LX500Error error)
        {
            // With no printer, the statistics and labels keep their previous values.
            if (error != LX500Error.NoPrinter)
            {
                _printStats.Refresh(_lx500);
                UpdateUI(false);
            }
        }

        private void Recalculate()
        {
            // Statistics, including the CostPerCart typed by the user, are saved before the
            // estimate is read, so the figures shown follow the latest price.
            _printStats.Save(_lx500);
            decimal perLabelPrice = 0;
            int labelsPerCart = 0;
            if (_printStats.GetLastPrintCost(ref perLabelPrice, ref labelsPerCart))
            {
                labelCostPerLabel.FontSize = 16.0;
                // Math.Round on a decimal rounds halves to even, so 0.1245 becomes 0.124; F3 then
                // always shows three decimals.
                labelCostPerLabel.Content = string.Format("{0} {1:F3} {2}"
                    , _myString.Get("EstimatedCost")
                    , Math.Round(perLabelPrice, 3)
                    , _myString.Get("PerLabel"));
                labelPrintsPerCart.Content = string.Format("{0} {1}", _myString.Get("PrintsPerCart"), labelsPerCart);
                labelPrintsPerCart.Visibility = Visibility.Visible;
            }
            else
            {
                // When no estimate can be made, a guidance message replaces the cost in a smaller
                // font and the prints-per-cart label is hidden.
                labelCostPerLabel.FontSize = 12.0;
                labelCostPerLabel.Content = _myString.Get("LabelEstimateMsg");
                labelPrintsPerCart.Visibility = Visibility.Hidden;
            }
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            Recalculate();
        }

        // This event is generated each time the tab is selected.
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The designer check stops Recalculate from running in the design view, where no
            // printer has been set.
            if (IsVisible && !System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                Recalculate();
            }
        }

        private void printQuote_Click(object sender, RoutedEventArgs e)
        {
            StartPrint();
        }

        private void saveReport_Click(object sender, RoutedEventArgs e)
        {
            SaveReport();
        }

        private void numericCartCost_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            var escapedDecimalSeparator = Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            // The braces are passed as arguments so the pattern keeps its quantifiers; with "." as
            // separator it becomes ^[0-9]{0,3}(\.[0-9]{0,2})?$, which accepts "12.5" and ".5" but
            // rejects "1234" and "1.234". An empty box also matches, but then TryParse fails and
            // CostPerCart is left unchanged.
            var regex = new Regex(string.Format(CultureInfo.InvariantCulture, "^[0-9]{0}0,3{1}({2}[0-9]{3}0,2{4})?$", "{", "}", escapedDecimalSeparator, "{", "}"));
            if (regex.IsMatch(t.Text))
            {
                double cost;
                // Parsing uses the current culture, which has the same separator the pattern was
                // built from.
                if (Double.TryParse(t.Text, out cost))
                {
                    _printStats.CostPerCart = cost;
                }
                _numConsecutiveReverts = 0;
            }
            else
            {
                // Setting t.Text raises TextChanged again; if the restored value still fails the
                // pattern, the revert repeats up to five times, and then the bad text stays. Any
                // valid text resets the counter.
                if (_numConsecutiveReverts < 5)
                {
                    t.Text = String.Format("{0:0.00}", _printStats.CostPerCart);
                    e.Handled = false;
                    ++_numConsecutiveReverts;
                }
            }
        }

        private static bool IsTextValid(string text)
        {
            var escapedDecimalSeparator = Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            // Matches any run of characters other than digits and the current separator, so "1a"
            // is invalid and "1.5" is valid.
            Regex regex = new Regex(string.Format("[^0-9{0}]+", escapedDecimalSeparator));
            return !regex.IsMatch(text);
        }

        private void numericCartCost_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed characters before they reach the text box;
            // TextChanged still checks the full text afterward.
            e.Handled = !IsTextValid(e.Text);
        }

        private ImageSource ScreenGrab()
        {
            ImageSource img;

            // Size is cut to whole pixels at 96 DPI, which gives one pixel per device-independent
            // unit of the control.
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap(
                (int)this.ActualWidth,
                (int)this.ActualHeight,
                96d,
                96d,
                PixelFormats.Pbgra32);
            renderBitmap.Render(this);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderBitmap));

            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                // OnLoad reads the whole PNG, from its start, before the stream is disposed at the
                // end of the using block.
                img = BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat,
                                                              BitmapCacheOption.OnLoad);
            }

            return img;
        }

        public void StartPrint()
        {
            //Create the print dialog object and set options
            PrintDialog pDialog = new PrintDialog();

            // Display the dialog. This returns true if the user presses the Print button.
            Nullable<Boolean> print = pDialog.ShowDialog();
            if (print == true)
            {
                //User chose to print, so open up a new FixedDocument.
                FixedDocument fdoc = new FixedDocument();
                //Indicate the area to be printed on the page
                fdoc.DocumentPaginator.PageSize = new Size(pDialog.PrintableAreaWidth, pDialog.PrintableAreaHeight);

                FixedPage fPage1 = new FixedPage();
                fPage1.Width = fdoc.DocumentPaginator.PageSize.Width;
                fPage1.Height = fdoc.DocumentPaginator.PageSize.Height;
                //Create the image to be printed.
                var image = new Image();
                //Calculate the scaling factor so that the printout fits the page.
                double widthRatio = 1;
                double heightRatio = 1;
                double scaleVal = 1;
                // The scale can only shrink the image, never enlarge it. For a 1000 by 500 control
                // on an 800 by 1000 page, widthRatio is 0.8 and heightRatio stays 1, so scaleVal
                // is 0.8 and the image prints at 800 by 400.
                if (this.ActualWidth > fPage1.Width)
                {
                    widthRatio = fPage1.Width / this.ActualWidth;
                }

                if (this.ActualHeight > fPage1.Height)
                {
                    heightRatio = fPage1.Height / this.ActualHeight;
                }

                // The smaller ratio is taken so that both dimensions fit on the page.
                if (widthRatio < heightRatio)
                {
                    scaleVal = widthRatio;
                }
                else
                {
                    scaleVal = heightRatio;
                }

                ScaleTransform st = new ScaleTransform(scaleVal, scaleVal);
                image.RenderTransform = st;

                // Get an image of the current state of the cost control screen.
                image.Source = ScreenGrab();

                //Add the image to the page.
                fPage1.Children.Add(image);

                //Add the page to the document.
                PageContent page1 = new PageContent();
                ((System.Windows.Markup.IAddChild)page1).AddChild(fPage1);
                // The FixedPage goes onto the document through a PageContent wrapper, which is
                // added to the page collection.
                fdoc.Pages.Add(page1);

                //Send content to the printer.
                pDialog.PrintDocument(fdoc.DocumentPaginator, "Cost Screen Shot");
            }
        }

        private void SaveReport()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            // The suggested file name comes from the last printed file; for "job.lbl" it is
            // "job_Quote.jpg".
            string name = Path.GetFileNameWithoutExtension(_printStats.LastPrintFileName);
            dlg.Filter = "jpg files|*.jpg";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            dlg.FileName = name + "_Quote.jpg";

            Nullable<Boolean> response = dlg.ShowDialog();
            if (response == true)
            {
                // Unlike ScreenGrab, this render is encoded as JPEG and written straight to the
                // chosen file.
                RenderTargetBitmap rtb = new RenderTargetBitmap(
                    (int)this.ActualWidth,
                    (int)this.ActualHeight,
                    96d,
                    96d,
                    PixelFormats.Pbgra32);
                rtb.Render(this);
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(rtb));
                // FileMode.Create replaces any existing file at that path.
                using (FileStream strm = new FileStream(dlg.FileName, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(strm);
                }
            }
        }
    }
}
