/*
 * Backs a settings panel that edits the shared Config's server name and listening port, raising
 * PropertyChanged so bindings can show whether a port edit is pending and whether the saved port
 * differs from 12511. Typing in txtPort only flips PortChanged. The saved port changes only
 * through the apply or reset-to-default handlers, which then restart the listen servers and
 * invalidate the auto-detect cache. Settings is taken from MMRS.Instance when that exists at
 * construction.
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
    ///   Interaction logic for GeneralSettings.xaml
    /// </summary>
    public partial class GeneralSettings : INotifyPropertyChanged
    {
        #region Fields

        private bool _portChanged;
        private Config _settings;

        /// <summary>
        /// True while txtPort holds a number other than the saved port; the setter skips equal
        /// values and also notifies PortNotDefault, whose result depends on this flag.
        /// </summary>
        public bool PortChanged
        {
            get => _portChanged;
            set
            {
                if (value.Equals(_portChanged)) return;
                _portChanged = value;
                OnPropertyChanged("PortChanged");
                OnPropertyChanged("PortNotDefault");
            }
        }

        /// <summary>
        /// False while an edit is pending; otherwise true when Settings is null or its port is not
        /// 12511, e.g. saved 13000 gives true, saved 12511 gives false.
        /// </summary>
        public bool PortNotDefault
        {
            get
            {
                if (PortChanged) return false;
                return _settings is not { Port: 12511 };
            }
        }

        public string ServerName
        {
            get => _settings.ServerName;
            // Raises no PropertyChanged, and the auto-detect cache is invalidated on every set,
            // even when the name is unchanged.
            set
            {
                _settings.ServerName = value;
                MMRS.Instance.Servers.InvalidateAutoDetectCache();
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

        public GeneralSettings()
        {
            if (MMRS.Instance != null)
                _settings = MMRS.Instance.Settings;

            InitializeComponent();
        }

        #endregion

        #region Methods

        #region Events

        private void Port_Changed(object sender, TextChangedEventArgs e)
        {
            // Cleared first so non-numeric text or text equal to the saved port leaves the flag
            // false; with port 12511, typing 13000 sets it and typing abc clears it.
            PortChanged = false;

            int tmpIntVal;
            if (!int.TryParse(txtPort.Text, out tmpIntVal)) 
                return;

            if (tmpIntVal == Settings.Port)
                return;

            PortChanged = true;
        }

        private void RestartListenersClicked(object sender, RoutedEventArgs e)
        {
            int tmpIntVal;
            // Rejects non-numbers and anything outside 1024 to 65535 inclusive, leaving the saved
            // port untouched.
            if (!int.TryParse(txtPort.Text, out tmpIntVal) || tmpIntVal < 1024 || tmpIntVal > 65535)
            {
                System.Windows.MessageBox.Show("The port number must be a number between 1024 and 65 535.",
                    "Invalid port",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Hand);
                return;
            }

            Settings.Port = tmpIntVal;
            // The box text now matches the saved port, so no edit is pending.
            PortChanged = false;
            MMRS.Instance.Servers.RestartListenServers();
            MMRS.Instance.Servers.InvalidateAutoDetectCache();
        }

        private void UndoPortChangeClicked(object sender, RoutedEventArgs e)
        {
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
            // Null when nothing has subscribed, so the check avoids invoking an empty event.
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
            // Raised explicitly because PortChanged may already be false, in which case its setter
            // returns early and sends no notification.
            OnPropertyChanged("PortNotDefault");
            MMRS.Instance.Servers.RestartListenServers();
            MMRS.Instance.Servers.InvalidateAutoDetectCache();
        }

        #endregion
    }
}
