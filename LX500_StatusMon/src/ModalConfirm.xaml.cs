/*
 * Shows a modal dialog with a message and a title, and turns the clicked button's caption into the
 * dialog result. If YesNo is requested, the two buttons are relabelled Yes and No. A caption of
 * Yes or OK gives true; any other caption gives false.
 */
using System.Windows;
using System.Windows.Controls;

namespace LX500_StatusMon
{
    /// <summary>
    /// Interaction logic for ModalConfirm.xaml
    /// </summary>
    public partial class ModalConfirm : Window
    {
        public ModalConfirm(string Message, string Title, MessageBoxButton Buttons)
        {   InitializeComponent();
            DisplayMessage.Text = Message;
            this.Title = Title;

            switch (Buttons)
            {
                // OKCancel keeps the captions the buttons already have. Any MessageBoxButton value
                // other than the two listed matches neither case and changes nothing.
                case MessageBoxButton.OKCancel:
                    break;
                case MessageBoxButton.YesNo:
                    UserButton1.Content = "Yes";
                    UserButton2.Content = "No";
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The result depends on the caption text alone, so changing a button's Content changes
            // which result that button returns.
            switch ((sender as Button).Content.ToString())
            {
                case "Yes":
                case "OK":
                    this.DialogResult = true;
                    break;
                default:
                    this.DialogResult = false;
                    break;
            }
            this.Close();
        }

    }
}
