/*
 * A WPF user control that offers three cartridge tasks (change, align and clean) and walks the
 * user through each one on an instruction tab driven by a CartridgeInstructionController.
 * ChangePrinter builds a new controller for each printer and hands it four callbacks, which set
 * the instruction text, the image and the Next, special and Cancel buttons. Each task button
 * starts a sequence on the controller and switches tabControlCartridge to index 1. Finishing with
 * Next, pressing Cancel or unloading the tab control switches it back to index 0. All visible text
 * is looked up by key through the shared StringHandlerST instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using ElreVel.PrinterLibrary;
using ElreVel.Logging;

namespace LX500_StatusMon
{
    /// <summary>
    /// Interaction logic for CartridgeControl.xaml
    /// </summary>
    public partial class CartridgeControl : UserControl, ITabItem
    {
        StringHandlerST _myString;
        readonly TracerST _trace;

        /// <summary>
        /// Replaced on every ChangePrinter call and set to null when no printer is attached, so
        /// members that use it depend on a printer being set first.
        /// </summary>
        CartridgeInstructionController CartridgeInstructionController { get; set; }
        private CartridgeInstructionController CreateInstructionController()
        {
            // The controller gets the printer held in LX500 when it is created, so LX500 must be
            // assigned before this runs, as ChangePrinter does.
            return new CartridgeInstructionController(InstructionGuiUpdate,
                                                      InstructionButtonUpdate,
                                                      InstructionSpecialButtonUpdate,
                                                      InstructionCancelButtonUpdate,
                                                      LX500);
        }

        public CartridgeControl()
        {
            InitializeComponent();
            _myString = StringHandlerST.Instance;
            _trace = TracerST.Instance;

            // Collapsing every TabItem hides the tab headers, so the user cannot switch tabs and
            // only code can change pages through SelectedIndex.
            Style style = new Style();
            style.Setters.Add(new Setter(TabItem.VisibilityProperty, Visibility.Collapsed));
            tabControlCartridge.ItemContainerStyle = style;
        }

        public ILX500Printer LX500 { private set; get; }
        private bool PrinterAttached { get { return LX500 != null; } }

        /// <summary>
        /// A null printer disables the whole control and drops the controller. Any other printer
        /// gets a freshly built controller, and any earlier one is replaced.
        /// </summary>
        public void ChangePrinter(ILX500Printer newLX500)
        {
            LX500 = newLX500;
            if (LX500 == null)
            {
                this.IsEnabled = false;
                this.CartridgeInstructionController = null;
            }
            else
            {
                this.IsEnabled = true;
                this.CartridgeInstructionController = CreateInstructionController();
            }
        }

        public void UpdateStrings()
        {
            _myString.UpdateText(buttonChangeCartridge, "ChangeCartridge");
            _myString.UpdateText(buttonAlignPrinthead, "AlignPrinthead");
            _myString.UpdateText(buttonCleanCartridge, "CleanPrinthead");

            // Each block is cleared first so repeated calls rebuild the text instead of appending
            // it again. The block then holds a bold title, a line break and the description.
            textBlockChangeCartridge.Inlines.Clear();
            textBlockChangeCartridge.Inlines.Add(new Bold(new Run(_myString.Get("ChangeCartridge"))));
            textBlockChangeCartridge.Inlines.Add(new Run("\n"));
            textBlockChangeCartridge.Inlines.Add(new Run(_myString.Get("ChangeCartridgeDesc")));

            textBlockAlignCartridge.Inlines.Clear();
            textBlockAlignCartridge.Inlines.Add(new Bold(new Run(_myString.Get("AlignPrinthead"))));
            textBlockAlignCartridge.Inlines.Add(new Run("\n"));
            textBlockAlignCartridge.Inlines.Add(new Run(_myString.Get("AlignPrintheadDesc")));

            textBlockCleanCartridge.Inlines.Clear();
            textBlockCleanCartridge.Inlines.Add(new Bold(new Run(_myString.Get("CleanPrinthead"))));
            textBlockCleanCartridge.Inlines.Add(new Run("\n"));
            textBlockCleanCartridge.Inlines.Add(new Run(_myString.Get("CleanPrintheadDesc")));
        }

        /// <summary>
        /// Returns false while an instruction sequence is active and true otherwise.
        /// </summary>
        bool ITabItem.AllowErrorHandling()
        {
            if (CartridgeInstructionController.IsActive)
                return false;

            return true;
        }

        /// <summary>
        /// Uses the first-install sequence of the controller instead of the normal change-cartridge
        /// one, then shows the instruction tab.
        /// </summary>
        public void FirstTimeInstall()
        {
            // Start the cartridge change instruction set
            CartridgeInstructionController.StartFirstTimeInstall();

            // Change to the cartridge change tab
            tabControlCartridge.SelectedIndex = 1;
        }

        //
        // Instruction callbacks
        //
        private void InstructionGuiUpdate(string[] instructionText, string instructionImage)
        {
            // An empty path hides the image by setting its opacity to zero, leaving the old Source
            // in place. A non-empty path is loaded as a relative URI.
            if (instructionImage.Length > 0)
            {
                imageCartridgeInstructions.Opacity = 1.0;
                imageCartridgeInstructions.Source = new BitmapImage(new Uri(instructionImage, UriKind.Relative));
            }
            else
                imageCartridgeInstructions.Opacity = 0.0;

            // Each entry is a string key that is translated and followed by a newline, so two keys
            // A and B produce "textA\ntextB\n".
            string instructionString = "";
            foreach(string instructionLine in instructionText)
            {
                instructionString += _myString.Get(instructionLine);
                instructionString += "\n";
            }

            textCartridgeInstructions.Text = instructionString;
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the button's layout space, so the other controls do
        /// not move when it disappears.
        /// </summary>
        private void InstructionButtonUpdate(string buttonText, bool bShow)
        {
            buttonCartridgeInstructionsNext.Content = _myString.Get(buttonText);
            if (bShow)
                buttonCartridgeInstructionsNext.Visibility = Visibility.Visible;
            else
                buttonCartridgeInstructionsNext.Visibility = Visibility.Hidden;
        }

        private void InstructionSpecialButtonUpdate(string buttonText, bool bShow)
        {
            // A null or empty caption leaves the previous caption in place, and only the
            // visibility changes.
            if (!String.IsNullOrEmpty(buttonText))
                buttonCartridgeInstructionsSpecial.Content = _myString.Get(buttonText);
            if (bShow)
                buttonCartridgeInstructionsSpecial.Visibility = Visibility.Visible;
            else
                buttonCartridgeInstructionsSpecial.Visibility = Visibility.Hidden;
        }

        private void InstructionCancelButtonUpdate(string buttonText, bool bShow)
        {
            buttonCartridgeInstructionsCancel.Content = _myString.Get(buttonText);
            if (bShow)
                buttonCartridgeInstructionsCancel.Visibility = Visibility.Visible;
            else
                buttonCartridgeInstructionsCancel.Visibility = Visibility.Hidden;
        }

        //
        // Button Handlers
        //
        private void buttonChangeCartridge_Click(object sender, RoutedEventArgs e)
        {
            CartridgeInstructionController.StartChangeCartridge();
            tabControlCartridge.SelectedIndex = 1;
        }

        private void buttonAlignPrinthead_Click(object sender, RoutedEventArgs e)
        {
            // Alignment starts only when the printer reports zero print jobs. Otherwise a
            // localized message is shown and the tab stays where it is.
            if (LX500.GetNumberOfPrintJobs() == 0)
            {
                CartridgeInstructionController.StartAlignment();
                tabControlCartridge.SelectedIndex = 1;
            }
            else
            {
                MessageBox.Show(Window.GetWindow(this), _myString.Get("ErrorJobsInPrintQueue"));
            }
        }

        private void buttonCleanCartridge_Click(object sender, RoutedEventArgs e)
        {
            // Same queue check as alignment: cleaning starts only with an empty print queue.
            if (LX500.GetNumberOfPrintJobs() == 0)
            {
                CartridgeInstructionController.StartClean();
                tabControlCartridge.SelectedIndex = 1;
            }
            else
            {
                MessageBox.Show(Window.GetWindow(this), _myString.Get("ErrorJobsInPrintQueue"));
            }
        }

        private void buttonCartridgeInstructionsNext_Click(object sender, RoutedEventArgs e)
        {
            // A true result is treated as the end of the sequence. The app leaves first-install
            // mode if it was in it, and the task list is shown again.
            if (CartridgeInstructionController.HandleNextButton())
            {
                // Update the app state to no longer be the first time install
                if (((App)App.Current).ApplicationStartupMode == StartupMode.FirstInstall)
                    ((App)App.Current).ApplicationStartupMode = StartupMode.Normal;
                tabControlCartridge.SelectedIndex = 0;
            }
        }

        private void buttonCartridgeInstructionsSpecial_Click(object sender, RoutedEventArgs e)
        {
            CartridgeInstructionController.HandleSpecialButton();
        }

        /// <summary>
        /// Cancels an active sequence when the tab control is unloaded. The PrinterAttached check
        /// comes first because the controller is null without a printer.
        /// </summary>
        private void tabControlCartridge_Unloaded(object sender, RoutedEventArgs e)
        {
            if (PrinterAttached)
            {
                if (CartridgeInstructionController.IsActive)
                {
                    CartridgeInstructionController.Cancel();
                    tabControlCartridge.SelectedIndex = 0;
                }
            }
        }

        void buttonCartridgeInstructionsCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel is only forwarded while a sequence is active, so pressing it with nothing
            // running changes nothing.
            if (CartridgeInstructionController.IsActive)
            {
                CartridgeInstructionController.Cancel();
                tabControlCartridge.SelectedIndex = 0;
            }
        }
    }
}
