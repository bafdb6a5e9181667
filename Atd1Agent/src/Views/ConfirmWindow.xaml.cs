/*
 * A modal yes/no dialog that shows the given message, optionally capping its width. OK sets
 * DialogResult to true and Cancel sets it to false, then each closes the window.
 */
using System.Windows;

namespace Atd1Agent.Views
{
    /// <inheritdoc cref="Window" />
    /// <summary>
    /// ConfirmWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ConfirmWindow
    {
        public ConfirmWindow(string message)
        {
            InitializeComponent();
            Message.Text = message;
        }

        public ConfirmWindow(string message, int width) : this(message)
        {
            MaxWidth = width;
        }

        private void ClickOk(object sender, RoutedEventArgs e)
        {
            // A caller that opened the window with ShowDialog gets this value back as its return.
            DialogResult = true;
            Close();
        }

        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
