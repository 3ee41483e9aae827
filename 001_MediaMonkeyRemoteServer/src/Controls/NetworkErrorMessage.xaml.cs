using System;
using System.Windows;

namespace MediaMonkey_Remote_Server.Controls
{
    /// <summary>
    /// Banner for a listener that could not start: its text and a link to the network settings.
    /// </summary>
    public partial class NetworkErrorMessage
    {
        public event Action NetworkSettingsRequested;

        public string Text
        {
            get => MessageText.Text;
            set => MessageText.Text = value;
        }

        public NetworkErrorMessage()
        {
            InitializeComponent();
        }

        private void NetworkSettingsClicked(object sender, RoutedEventArgs e)
        {
            NetworkSettingsRequested?.Invoke();
        }

        private void CloseClicked(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
