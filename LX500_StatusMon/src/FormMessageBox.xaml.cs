using System.Windows;

namespace LX500_StatusMon
{
    /// <summary>
    /// A message box with one or two buttons of the caller's captions, each standing for a
    /// MessageBoxResult.
    /// </summary>
    public partial class FormMessageBox : Window
    {
        private readonly MessageBoxResult _result1;
        private readonly MessageBoxResult _result2;
        private MessageBoxResult _result = MessageBoxResult.None;

        public FormMessageBox(string message, string title, string button1Text, MessageBoxResult result1,
                              string button2Text = null, MessageBoxResult result2 = MessageBoxResult.None)
        {
            InitializeComponent();
            Title = title;
            textMessage.Text = message;
            button1.Content = button1Text;
            _result1 = result1;
            _result2 = result2;
            if (button2Text == null)
                button2.Visibility = Visibility.Collapsed;
            else
                button2.Content = button2Text;
        }

        /// <summary>
        /// Shows the box modally; returns the clicked button's result, None when closed otherwise.
        /// </summary>
        public MessageBoxResult ShowDialog(Window owner)
        {
            Owner = owner;
            ShowDialog();
            return _result;
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            _result = _result1;
            Close();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            _result = _result2;
            Close();
        }
    }
}
