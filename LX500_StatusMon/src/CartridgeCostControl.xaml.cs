/*
 * A WPF user control that lists a printer's saved print jobs in a grid, holds a cartridge cost
 * text box, and can print or save a snapshot of itself. ChangePrinter attaches the printer model
 * and enables the control only when one is given. Update binds the grid to that model's saved
 * jobs, so it needs a non-null printer first because it reads LX500 without a check. PrintReport
 * and SaveReport both render the control at its current on-screen size into a 96 DPI bitmap.
 * Printing scales that bitmap down to fit the printable page, while saving writes it as a PNG to
 * the user's Pictures folder, named after the printer.
 */
using ElreVel.PrinterLibrary;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;

namespace LX500_StatusMon
{
    /// <summary>
    /// Interaction logic for CartridgeCostControl.xaml
    /// </summary>
    public partial class CartridgeCostControl : UserControl
    {
        /// <summary>
        /// The setter is private, so the printer can only be replaced through ChangePrinter.
        /// </summary>
        public IRX500Printer LX500 { get; private set; }

        private bool PrinterAttached { get { return LX500 != null; } }

        /// <summary>
        /// Attaches a new class model to this control.
        /// </summary>
        /// <param name="newLX500"></param>
        public void ChangePrinter(IRX500Printer newLX500)
        {
            LX500 = newLX500;
            // A disabled control also disables its child elements, so the UI cannot trigger the
            // handlers below while no printer is attached.
            if (LX500 == null)
            {

                IsEnabled = false;
            }
            else
            {
                IsEnabled = true;
            }
        }

        public CartridgeCostControl()
        {
            InitializeComponent();
        }

        private void ResetCartridgeCost(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Update all the controls on this control.
        /// </summary>
        public void Update()
        {
            // The null-conditional only covers Statistics: if it is null, the grid's ItemsSource
            // becomes null and the grid is cleared.
            PrintJobsGrid.ItemsSource = LX500.Statistics?.SavedJobs;
        }

        public void UpdateStrings()
        {
            // Giving the text box the current UI culture's XmlLanguage makes bound values format
            // for that culture. The grid then copies the same language.
            CartridgeCost.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);
            PrintJobsGrid.Language = CartridgeCost.Language;
        }

        private ImageSource ScreenGrab()
        {
            ImageSource result;
            // The size is truncated to whole pixels. At 96 DPI, one pixel equals one
            // device-independent unit, so the bitmap matches the on-screen size.
            var renderTargetBitmap = new RenderTargetBitmap((int)ActualWidth,
                                     (int)ActualHeight,
                                     96,
                                     96,
                                     PixelFormats.Pbgra32);
            renderTargetBitmap.Render(this);
            var bitmapEncoder = new PngBitmapEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            using (var stream = new MemoryStream())
            {
                bitmapEncoder.Save(stream);
                stream.Position = 0;
                // OnLoad decodes the pixels right away, from the start of the PNG, so the image
                // stays usable after the using block disposes the stream.
                result = BitmapFrame.Create(stream,
                    BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.OnLoad);
            }
            return result;
        }

        private void PrintReport(object sender, RoutedEventArgs e)
        {
            var printDialog = new System.Windows.Controls.PrintDialog();
            // ShowDialog returns a nullable bool, so a cancelled dialog and a null result are both
            // treated as "do not print".
            var dialogOk = printDialog.ShowDialog();
            if (dialogOk == true)
            {
                var fixedDocument = new FixedDocument();
                fixedDocument.DocumentPaginator.PageSize = new Size(
                    printDialog.PrintableAreaWidth,
                    printDialog.PrintableAreaHeight
                );
                FixedPage fixedPage = new FixedPage()
                {
                    Width = fixedDocument.DocumentPaginator.PageSize.Width,
                    Height = fixedDocument.DocumentPaginator.PageSize.Height,
                };
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                // The factors start at 1, so a control that fits the page prints at actual size
                // and is never enlarged.
                double wFactor = 1;
                double hFactor = 1;
                double factor = 1;
                if (this.ActualWidth > fixedPage.Width)
                {
                    wFactor = fixedPage.Width / this.ActualWidth;
                }
                if (this.ActualHeight > fixedPage.Height)
                {
                    hFactor = fixedPage.Height / this.ActualHeight;
                }
                // Using the smaller factor for both axes keeps the aspect ratio. For example, a
                // 1000x500 control on an 800x1000 page gives wFactor 0.8 and hFactor 1, so factor
                // is 0.8 and the image prints at 800x400.
                if (wFactor < hFactor) { factor = wFactor; }
                else { factor = hFactor; }
                // A RenderTransform scales the image at render time without changing its layout
                // size.
                image.RenderTransform = new System.Windows.Media.ScaleTransform(factor, factor);
                image.Source = ScreenGrab();
                fixedPage.Children.Add(image);
                PageContent pageContent = new PageContent();
                ((System.Windows.Markup.IAddChild)pageContent).AddChild(fixedPage);
                fixedDocument.Pages.Add(pageContent);
                printDialog.PrintDocument(fixedDocument.DocumentPaginator, "Cost Screen Shot");
            }
        }

        private void SaveReport(object sender, RoutedEventArgs e)
        {
            var renderTargetBitmap = new RenderTargetBitmap((int)ActualWidth,
                                     (int)ActualHeight,
                                     96,
                                     96,
                                     PixelFormats.Pbgra32);
            renderTargetBitmap.Render(this);
            var bitmapEncoder = new PngBitmapEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            // The path joins the Pictures folder, a backslash and the printer name as it stands.
            var saveHere = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures) + string.Format("\\{0}_CostReport.png", LX500.PrinterName);
            using (var stream = new MemoryStream())
            {
                bitmapEncoder.Save(stream);
                stream.Position = 0;
                // The PNG bytes are decoded into a System.Drawing image so they can be written to
                // the file path.
                using (var img = System.Drawing.Image.FromStream(stream))
                    img.Save(saveHere);
            }
        }

        private void CartridgeCost_KeyUp(object sender, KeyEventArgs e)
        {
            // Pressing Enter pushes the typed text into the bound source immediately, instead of
            // waiting for the binding's own update trigger.
            if (e.Key == Key.Return)
            {
                CartridgeCost.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
    }
}
