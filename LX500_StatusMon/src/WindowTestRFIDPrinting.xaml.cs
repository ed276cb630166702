/*
 * A test window that sends a number of RFID encodes to the printer, each optionally followed by
 * printing an image dropped onto imagePrint. buttonGo_Click checks the data and the stock size,
 * then disables itself while it awaits SendJob. SendJob runs the copy loop on a thread-pool task,
 * so the UI stays responsive during the one-second pauses. Each copy queues the RFID data, prints
 * the chosen image on a custom paper size built from the width and height fields, then waits.
 * ShowDialog here calls Show, so the window is not modal.
 */
using System;
using System.Drawing.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElreVel.PrinterLibrary;
using ElreVel.Logging;

namespace LX500_StatusMon
{
    /// <summary>
    /// Interaction logic for WindowTestRFIDPrinting.xaml
    /// </summary>
    public partial class WindowTestRFIDPrinting : Window
    {
        /// <summary>
        /// Checked at the start of each copy; when true, the loop ends before sending more.
        /// </summary>
        bool _fCancel;
        /// <summary>
        /// Stock size in inches. SendJob multiplies it by 100 to get PaperSize units, so 4.0 by 2.0
        /// becomes 400 by 200 hundredths of an inch.
        /// </summary>
        const double _defaultWidth = 4.0;
        const double _defaultHeight = 2.0;

        readonly TracerST _trace;
        IRX500Printer _lx500;
        string _selectedPrintFileName;
        StringHandlerST _myString;

        public WindowTestRFIDPrinting(IRX500Printer lx500)
        {
            // Initialize
            _lx500 = lx500;
            _trace = TracerST.Instance;
            _fCancel = false;
            _selectedPrintFileName = "";
            _myString = StringHandlerST.Instance;
            // Initializations
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            width.Text = _defaultWidth.ToString();
            height.Text = _defaultHeight.ToString();
            // Limits the copy count to 1 through 1000, starting at 1.
            copies.MinValue = 1;
            copies.MaxValue = 1000;
            copies.Value = 1;
            textBoxDataToEncode.Text = "1234567890";
            UpdateStrings();
        }

        private void UpdateStrings()
        {
            labelImageToPrint.Content = _myString.Get("RFIDImageToPrint");
            labelStockSize.Content = _myString.Get("RFIDStockSize");
            labelDataToEncode.Content = _myString.Get("RFIDDataToEncode");
            labelCopies.Content = _myString.Get("Copies");
            labelHeight.Content = _myString.Get("Height");
            labelWidth.Content = _myString.Get("Width");
            buttonGo.Content = _myString.Get("Go");
            // The chained assignment puts the same localized title on the window and on labelTest.
            labelTest.Content = this.Title = _myString.Get("RFIDTestTitle");
        }

        /// <summary>
        /// Uses Show, so this returns at once and the owner window stays usable.
        /// </summary>
        public void ShowDialog(Window owner)
        {
            Owner = owner;
            this.Show();
        }

        private async void buttonGo_Click(object sender, RoutedEventArgs e)
        {
            // Rejects data longer than 12 characters; a length of exactly 12 passes.
            if (textBoxDataToEncode.Text.Length > 12)
            {
                MessageBox.Show("The RFID data must be less then 12 characters");
                return;
            }

            // Odd lengths are rejected: "12345" fails, while "123456" passes.
            if ((textBoxDataToEncode.Text.Length % 2) > 0)
            {
                MessageBox.Show("The RFID data must be an even number of characters");
                return;
            }


            // If either value fails to parse, nothing is sent.
            double newWidth = 0.0;
            double newHeight = 0.0;
            try
            {
                // double.Parse uses the current culture, so the decimal separator depends on
                // system settings.
                newWidth = double.Parse(width.Text);
                newHeight = double.Parse(height.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("The stock width and height must be numbers");
                return;
            }

            // The button stays disabled until printing ends.
            this.buttonGo.IsEnabled = false;
            // The values are read on the UI thread before the task starts, so later edits do not
            // affect a running job.
            await SendJob(textBoxDataToEncode.Text, _selectedPrintFileName, copies.Value, newWidth, newHeight);
            this.buttonGo.IsEnabled = true;
        }

        private async Task SendJob(string RFIDData, string printFileName, int copies, double width, double height)
        {
            await Task.Run(() =>
            {
                for (int i = 0; i < copies; i++)
                {
                    if (_fCancel) return;

                    _trace.LogMsg($"WindowTestRFIDPrinting: Sending Print {i.ToString()}");
                    // The RFID data is queued on every copy, even when no image has been dropped.
                    _lx500.SendRFIDToPrinterQueue(RFIDData, (byte)Segment.EPC);
                    if (!String.IsNullOrEmpty(printFileName))
                    {
                        // Converts inches to hundredths of an inch, truncating: a width of 3.456
                        // gives 345.
                        int pageWidth = (int)(width * 100);
                        int pageHeight = (int)(height * 100);
                        // The path is copied into a local for the PrintPage handler, which reads
                        // it when the page is printed.
                        string printFileNameCaptured = printFileName;
                        PrintDocument printDoc = new PrintDocument();
                        printDoc.PrinterSettings.PrinterName = _lx500.PrinterName;
                        // StandardPrintController prints without the status dialog that
                        // PrintDocument shows by default.
                        printDoc.PrintController = new StandardPrintController();            
                        printDoc.PrintPage += (sender, e) =>
                        {
                            // The file is opened again for each page and disposed right after it
                            // is drawn at the page origin.
                            using (System.Drawing.Image printImage = System.Drawing.Image.FromFile(printFileNameCaptured))
                                e.Graphics.DrawImage(printImage, 0, 0);
                        };
                        printDoc.DefaultPageSettings.PaperSize = new PaperSize("Custom", pageWidth, pageHeight);
                        printDoc.Print();
                    }

                    // Waits one second after every copy, including the last.
                    System.Threading.Thread.Sleep(1000);
                }
                _trace.LogMsg("WindowTestRFIDPrinting: Finished Sending Print");
            });
        }
        /// <summary>
        /// Only the first dropped file is used; when it loads as an image its path is kept for
        /// printing and a preview is scaled to exactly fill the 200 x 100 image box, ignoring
        /// aspect ratio.
        /// </summary>
        private void imagePrint_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                try
                {
                    var wpfOriginalImage = new BitmapImage(new Uri(fileNames[0], UriKind.RelativeOrAbsolute));
                    // Scale factors are box size over pixel size, so a 400 by 400 image in the 200
                    // by 100 box scales by 0.5 and 0.25.
                    var wpfTransformedImage = new TransformedBitmap(wpfOriginalImage, new ScaleTransform(imagePrint.Width / wpfOriginalImage.PixelWidth, imagePrint.Height / wpfOriginalImage.PixelHeight));
                    imagePrint.Source = wpfTransformedImage;
                    // Stored only after the preview loads, so a file that fails to load keeps the
                    // earlier selection.
                    _selectedPrintFileName = fileNames[0];
                }
                catch (Exception)
                {
                    MessageBox.Show("The dropped file must be an image");
                }
            }
        }

        private void imagePrint_DragOver(object sender, DragEventArgs e)
        {
            // Shows the copy cursor only for file drops, and refuses other data.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;
        }

    }
}
