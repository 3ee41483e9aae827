using System;
using System.Windows;
using MediaMonkey_Remote_Library;
using NLog;

namespace MediaMonkey_Remote_Server.Controls
{
    /// <summary>
    /// Banner shown when the player is not running, with a button to launch it.
    /// </summary>
    public partial class MediaMonkeyNotRunningMessage
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public MediaMonkeyNotRunningMessage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Launches the player, then connects to it. Launch blocks for up to about 5 seconds while
        /// it waits for the process; an exception from it counts as a failed launch. The banner
        /// closes once the player runs.
        /// </summary>
        public async void LaunchMM()
        {
            var controller = MMRS.Instance.Controller;
            bool launched;
            try
            {
                launched = controller.MediaMonkey.Launch();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to launch MM.");
                launched = false;
            }

            if (!launched)
            {
                MessageBox.Show("MediaMonkey could not be launched. Please start it manually.", "Launch failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            await controller.LookForMediaMonkey();
            Visibility = Visibility.Collapsed;
        }

        private void LaunchClicked(object sender, RoutedEventArgs e)
        {
            LaunchMM();
        }

        private void CloseClicked(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
