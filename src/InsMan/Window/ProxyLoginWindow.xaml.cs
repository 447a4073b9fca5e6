/*
 * The proxy sign-in dialog that Proxy.Check opens when the proxy asks for credentials. It shows
 * the server's message, takes a user name and a password, and closes with true on OK and false on
 * cancel.
 */
using System.Windows;

namespace InsMan.Window
{
    /// <summary>
    /// ProxyLoginWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ProxyLoginWindow : System.Windows.Window
    {
        public ProxyLoginWindow()
        {
            InitializeComponent();
        }

        public string Message
        {
            get => messageText.Text;
            set => messageText.Text = value;
        }

        public string UserName
        {
            get => userNameBox.Text;
            set => userNameBox.Text = value;
        }

        public string UserPass
        {
            get => userPassBox.Password;
            set => userPassBox.Password = value;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
