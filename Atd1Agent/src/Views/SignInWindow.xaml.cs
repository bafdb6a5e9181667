/*
 * Dialog that copies the account fields of a SettingData into its controls. On OK it writes the
 * edited values back into that same object and sets DialogResult to true. Cancel sets it to false
 * and leaves the object untouched, so the caller reads Data only after a true result.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Atd1Agent.Settings;

namespace Atd1Agent.Views
{
    /// <summary>
    /// SignInWindow.xaml の相互作用ロジック。SettingData のアカウント設定を入力する。
    /// </summary>
    public partial class SignInWindow
    {
        public SettingData Data { get; }

        public SignInWindow(SettingData data, string message = null)
        {
            InitializeComponent();
            Data = data;
            Tenant.Text = data.tenant;
            Id.Text = data.id;
            Password.Password = data.password;
            // When no item's text equals the stored protocol, nothing is selected, and ClickOk
            // then falls back to HTTPS.
            Protocol.SelectedItem = Protocol.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (string) item.Content == data.protocol);
            Host.Text = data.host;
            Port.Text = data.port;
            UseAutenticationProxy.IsChecked = data.useAutenticationProxy;
            ProxyId.Text = data.proxyId;
            ProxyPassword.Password = data.proxyPassword;
            Message.Text = message ?? string.Empty;
        }

        private void ClickOk(object sender, RoutedEventArgs e)
        {
            Data.tenant = Tenant.Text;
            Data.id = Id.Text;
            Data.password = Password.Password;
            // Falls back to HTTPS when no item is selected or its content is not a string.
            Data.protocol = (Protocol.SelectedItem as ComboBoxItem)?.Content as string ?? "HTTPS";
            Data.host = Host.Text;
            Data.port = Port.Text;
            // IsChecked is nullable, so only an explicit true turns the proxy authentication on.
            Data.useAutenticationProxy = UseAutenticationProxy.IsChecked == true;
            Data.proxyId = ProxyId.Text;
            Data.proxyPassword = ProxyPassword.Password;
            // Setting DialogResult on a modal window closes it and makes ShowDialog return this
            // value.
            DialogResult = true;
        }

        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
