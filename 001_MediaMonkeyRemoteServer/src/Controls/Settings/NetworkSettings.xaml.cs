/*
 * Code-behind for a panel that edits only the listening port of the shared Config, tracking a
 * pending edit and whether the saved port differs from 12511. Port_Changed compares txtPort with
 * the saved port, the apply handler validates and stores the value before restarting the listen
 * servers, and undo or reset bring the text back in step with the saved port; no auto-detect cache
 * is touched here.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using MediaMonkey_Remote_Library;
using MediaMonkey_Remote_Library.Settings;

using MediaMonkey_Remote_Server_2.Annotations;


namespace MediaMonkey_Remote_Server.Controls.Settings
{
    /// <summary>
    /// Interaction logic for NetworkSettings.xaml
    /// </summary>
    public partial class NetworkSettings : INotifyPropertyChanged
    {
        #region Fields

        private bool _portChanged;
        private Config _settings;
        public bool PortChanged
        {
            get => _portChanged;
            set
            {
                // Equal values return early without notifying; each real change also notifies
                // PortNotDefault, which reads this flag.
                if (value.Equals(_portChanged)) return;
                _portChanged = value;
                OnPropertyChanged("PortChanged");
                OnPropertyChanged("PortNotDefault");
            }
        }

        public bool PortNotDefault
        {
            get
            {
                if (PortChanged) return false;
                // A null Settings counts as not default, since the property pattern fails on null.
                return _settings is not { Port: 12511 };
            }
        }

        public Config Settings
        {
            get => _settings;
            set
            {
                if (Equals(value, _settings)) return;
                _settings = value;
                OnPropertyChanged("Settings");
            }
        }

        #endregion

        #region CTor

        public NetworkSettings()
        {
            if (MMRS.Instance != null)
                _settings = MMRS.Instance.Settings;

            InitializeComponent();
        }

        #endregion

        #region Methods

        #region Events
          

        private void RestartListenersClicked(object sender, RoutedEventArgs e)
        {
            int tmpIntVal;
            // Valid range is 1024 to 65535 inclusive; 80 or 70000 shows the error box and returns
            // without saving.
            if (!int.TryParse(txtPort.Text, out tmpIntVal) || tmpIntVal < 1024 || tmpIntVal > 65535)
            {
                System.Windows.MessageBox.Show("The port number must be a number between 1024 and 65 535.",
                    "Invalid port",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Hand);

                return;
            }

            Settings.Port = tmpIntVal;
            PortChanged = false;
            MMRS.Instance.Servers.RestartListenServers();
        }

        private void Port_Changed(object sender, TextChangedEventArgs e)
        {
            // Reset before parsing so unparsable text never leaves a stale pending flag.
            PortChanged = false;

            int tmpIntVal;
            if (!int.TryParse(txtPort.Text, out tmpIntVal)) 
                return;
            if (tmpIntVal == Settings.Port)
                return;

            PortChanged = true;
        }

        private void UndoPortChangeClicked(object sender, RoutedEventArgs e)
        {
            // Writing the saved value back to the box makes its text equal to Settings.Port again.
            txtPort.Text = Settings.Port.ToString();
        }

        #endregion

        #region INotify Property Changed

        /// <summary>
        ///   ReSharper INotifyPropertyChanged Support
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Null when nothing has subscribed, such as before bindings attach.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void SetToDefaultPortClicked(object sender, RoutedEventArgs e)
        {
            Settings.Port = 12511;
            txtPort.Text = Settings.Port.ToString();
            PortChanged = false;
            // Needed because the PortChanged setter skips notification when the flag was already
            // false.
            OnPropertyChanged("PortNotDefault");
            MMRS.Instance.Servers.RestartListenServers();
        }

        #endregion
    }
}
