/*
 * Runs the server's main window. It takes the shared MMRS instance and subscribes to its events
 * for tray toggling, UI-thread requests, server status, MediaMonkey status, updates, the sleep
 * timer and disposal. Those events show or hide warning panels and change bindable properties that
 * are announced through PropertyChanged. Closing the window only hides it, so the process keeps
 * running in the tray until the user confirms quitting. Window size, position and state are
 * written to MMC.Settings as they change. The update handler copies a restarter into the data
 * folder and starts it with this executable's path, then launches the auto updater with two URL
 * arguments.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using MediaMonkey_Remote_Library;
using MediaMonkey_Remote_Library.Communication;
using MediaMonkey_Remote_Library.Communication.Helpers;
using MediaMonkey_Remote_Library.Communication.Server;
using MediaMonkey_Remote_Library.MediaMonkey;
using MediaMonkey_Remote_Library.Settings;
using MediaMonkey_Remote_Server_2.Annotations;
using MediaMonkey_Remote_Server.Controls;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;

namespace MediaMonkey_Remote_Server
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private MMRS _mmc;

        /// <summary>
        /// The equality check stops repeated assignments from notifying. The statistics timer
        /// raises this property name directly so bindings read it again anyway.
        /// </summary>
        public MMRS MMC
        {
            get { return _mmc; }
            set
            {
                if (Equals(value, _mmc)) return;
                _mmc = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when MMRS or its server handler is missing, or the TCP listener is in any state
        /// other than Ok. It is computed on every read, so bindings only see a change when
        /// Servers_ServerStatusChanged raises its name.
        /// </summary>
        public bool NetworkTrouble
        {
            get
            {
                if (MMC == null || MMC.Servers == null)
                    return true;

                if (MMC.Servers.TcpStatus != ListenerStatus.Ok)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// True when there is no controller or when HasMMAccess reports no access.
        /// Controller_MediaMonkeyStatusChanged raises this name after each status change.
        /// </summary>
        public bool MediaMonkeyTrouble
        {
            get
            {
                if (MMC == null || MMC.Controller == null)
                    return true;

                return !MMC.Controller.HasMMAccess();
            }
        }

        /// <summary>
        /// Time of the last visibility change that was applied. ToggleVisible drops calls that come
        /// within 50 ms of it, and MinValue lets the first call through.
        /// </summary>
        private DateTime _lastToggle = DateTime.MinValue;
        /// <summary>
        /// Kept separately from IsVisible so that a call without a value can invert it. It starts
        /// as true to match the window being shown on creation.
        /// </summary>
        private bool _currentVisibility = true;
        private bool _accessViolationTrouble;
        private bool _sleepTimerStatus;
        private string _sleepTimerAction;
        private string _sleepTimerTime;

        public MainWindow()
        {
            InitializeComponent();

            MMC = MMRS.Instance;
            MMC.ToggleMainForm += ToggleVisible;
            // Lets library code run an action on the WPF dispatcher. Invoke blocks the raising
            // thread until the action finishes.
            MMC.UiThreadRequested += a =>
            {
                Application.Current.Dispatcher.Invoke(a);
            };
            MMC.Servers.ServerStatusChanged += Servers_ServerStatusChanged;
            MMC.Controller.MediaMonkeyStatusChanged += Controller_MediaMonkeyStatusChanged;
            // Brings the window forward and runs the same update path as the update button, on the
            // UI thread.
            MMC.Controller.LaunchUpdateRequested += c =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ToggleVisible(true);
                    UpdateNowClicked(null, null);
                });
            };
            MMC.Controller.SleepTimer.TimerExecuted += c =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    NotifyIcon.ShowBalloonTip("Sleep timer", string.Format("The sleep timer action ({0}) you set for {1} has been executed.", CommandHelper.GetFriendlyName(c.Command).ToLower(), c.ActionTime.ToString("HH:mm")), BalloonIcon.Info);
                });
            };
            // Runs on the raising thread without dispatching. Each of the three setters notifies
            // only when its value actually changes.
            MMC.Controller.SleepTimer.TimerStatusChanged += c =>
            {
                SleepTimerStatus = c.IsActive;
                SleepTimerTime = c.ActionTime.ToString("HH:mm");
                SleepTimerAction = CommandHelper.GetFriendlyName(c.Command).ToLower();
            };
            // Collapses the tray icon when MMRS is disposed.
            MMC.Disposing += c =>
            {
                NotifyIcon.Visibility = Visibility.Collapsed;
            };
            MMC.RunUpdateCheckAsync(false);
            // These two handlers are called once directly so the warning panels and trouble flags
            // reflect the state that existed before the subscriptions were made.
            Servers_ServerStatusChanged(MMC.Servers);
            Controller_MediaMonkeyStatusChanged(MMC.Controller);
            MMC.Translator.AccessViolationExceptionOccured += Translator_AccessViolationExceptionOccured;
            // Statistics raises no change notifications, so the statistics tab reads it again every
            // second.
            var statsTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            statsTimer.Tick += (s, e) => OnPropertyChanged(nameof(MMC));
            statsTimer.Start();
            logger.Debug("Form created.");

            // The tray status icons bind to the status indices of the remote-status control, so
            // both displays show the same values.
            TrayStatusMm.SetBinding(StatusDisplay.StatusProperty, new System.Windows.Data.Binding("StatusIndexMm") { Source = CtrlRemoteStatus });
            TrayStatusNet.SetBinding(StatusDisplay.StatusProperty, new System.Windows.Data.Binding("StatusIndexNet") { Source = CtrlRemoteStatus });

            // Every resize or move tries to save; SaveBounds filters out the states that should
            // not be stored.
            SizeChanged += (object sender, SizeChangedEventArgs args) => { SaveBounds(); };
            LocationChanged += (object sender, EventArgs args) => { SaveBounds(); };
            StateChanged += (object sender, EventArgs args) => {
                // Minimized is never written, so the stored state is either Normal or Maximized.
                if(WindowState != WindowState.Minimized)
                    MMC.Settings.WindowState = (int)WindowState;
            };
        }

        /// <summary>
        /// Writes the window rectangle only while the window is visible, not minimized, shown in
        /// the taskbar and at least 100 by 100; otherwise the last stored bounds stay. Hiding sets
        /// ShowInTaskbar to false, so size events raised while hidden are not saved. The int casts
        /// truncate, so a Left of 10.7 is stored as 10.
        /// </summary>
        private void SaveBounds()
        {
            if (WindowState == WindowState.Minimized)
                return;

            if (ShowInTaskbar == false)
                return;

            if (Width < 100 || Height < 100)
                return;

            if (!IsVisible)
                return;

            MMC.Settings.WindowBounds = new System.Drawing.Rectangle((int)Left, (int)Top, (int)Width, (int)Height);
        }

        /// <summary>
        /// A null argument inverts _currentVisibility and recurses with a concrete value. A call
        /// within 50 ms of the last applied change is dropped. Example: a toggle at t=0 shows the
        /// window, a toggle at t=30 ms returns without effect, and one at t=60 ms hides it.
        /// </summary>
        private void ToggleVisible(bool? visibility = null)
        {
            if (DateTime.Now.Subtract(_lastToggle).TotalMilliseconds < 50)
            {
                logger.Info("Too recent ToggleVisible call; exiting.");
                return;
            }

            if (visibility == null)
            {
                ToggleVisible(!_currentVisibility);
                return;
            }

            _lastToggle = DateTime.Now;
            _currentVisibility = visibility.Value;

            logger.Info("Setting visibility: " + visibility.Value);

            if (visibility.Value)
            {
                // WindowState is reset to Normal after Show so that a window hidden while
                // minimized comes back restored.
                Show();
                WindowState = WindowState.Normal;
                ShowInTaskbar = true;
                Activate();
            }
            else
            {
                Hide();
                ShowInTaskbar = false;
            }
        }

        /// <summary>
        /// Raises the access-violation notice only the first time. The flag stored in MMC.Settings
        /// makes every later occurrence show nothing.
        /// </summary>
        private void Translator_AccessViolationExceptionOccured()
        {
            if (!MMC.Settings.HasExperiencedAccessViolationException)
            {
                AccessViolationTrouble = true;
                MMC.Settings.HasExperiencedAccessViolationException = true;
            }
        }


        /// <summary>
        /// Calls itself again on the UI thread when raised from another thread, because it touches
        /// controls. Both panels are hidden first, and then at most one is shown. No panel appears
        /// within 30 seconds of AttemptedLaunch; for example, a launch attempt 10 seconds ago
        /// leaves both collapsed. If MediaMonkey is running but access fails, the missing panel is
        /// shown; if it is not running, the configured action decides.
        /// </summary>
        private void Controller_MediaMonkeyStatusChanged(Controller obj)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => Controller_MediaMonkeyStatusChanged(obj));
                return;
            }

            MissingMediaMonkey.Visibility = Visibility.Collapsed;
            MediaMonkeyNotRunning.Visibility = Visibility.Collapsed;

            var running = MMC.Controller != null && MMC.Controller.MediaMonkey.IsRunning;

            if (MediaMonkeyTrouble)
                if (DateTime.Now.Subtract(obj.MediaMonkey.AttemptedLaunch).TotalSeconds > 30)
                    if (running)
                    {
                        MissingMediaMonkey.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Any other action value leaves both panels collapsed.
                        switch (MMRS.Instance.Settings.MediaMonkeyNotRunningAction)
                        {
                            case MediaMonkeyNotRunningAction.ShowOptions:
                                ToggleVisible(true);
                                MediaMonkeyNotRunning.Visibility = Visibility.Visible;
                                break;
                            case MediaMonkeyNotRunningAction.LaunchMediaMonkey:
                                MediaMonkeyNotRunning.LaunchMM();
                                break;
                        }
                    }

            OnPropertyChanged("MediaMonkeyTrouble");
        }

        /// <summary>
        /// Each panel is shown only for its own listener status. Ok, or any other status, collapses
        /// both panels.
        /// </summary>
        private void Servers_ServerStatusChanged(ServerHandler server)
        {
            BusyPorts.Visibility = server.TcpStatus == ListenerStatus.TooManyUsed ? Visibility.Visible : Visibility.Collapsed;
            NetworkError.Visibility = server.TcpStatus == ListenerStatus.AccessDenied ? Visibility.Visible : Visibility.Collapsed;
            OnPropertyChanged("NetworkTrouble");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Cancelling the close keeps the window and the process alive; quitting goes through
        /// CloseApplication instead.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            ToggleVisible(false);
            e.Cancel = true;
        }

        /// <summary>
        /// Returns true after asking MMRS to quit and disposing the tray icon. Returns false if the
        /// user declines.
        /// </summary>
        private bool CloseApplication()
        {
            if (System.Windows.MessageBox.Show(this, "Are you sure you want to quit the server?\n\nYou will not be able to control MediaMonkey with the MediaMonkey Remote if the server isn't running.", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MMRS.Instance.Quit(null, null);
                NotifyIcon.Dispose();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the installer URL from UpdateInformation, or the default site, when the updater
        /// executable is missing or fails to start. The restarter steps sit in their own try block,
        /// so a failure there is logged and the updater is still launched.
        /// </summary>
        private void UpdateNowClicked(object sender, RoutedEventArgs e)
        {
            logger.Debug("Preparing for update.");

            var dir = AppDomain.CurrentDomain.BaseDirectory;
            var updaterPath = Path.Combine(dir, "AutoUpdater.exe");

            logger.Debug("Working dir: " + dir);
            logger.Debug("Updater path: " + updaterPath);

            if (File.Exists(updaterPath))
            {
                try
                {
                    try
                    {
                        var restartPath = Paths.DataFile("restart.txt");
                        var restarterCurrent = Path.Combine(dir, "Restarter.exe");
                        var restarterDest = Paths.DataFile("_restarter.exe");
                        var executable = Assembly.GetExecutingAssembly().Location;

                        logger.Debug("Executable path: " + executable);
                        logger.Debug("Restart file: " + restartPath);
                        logger.Debug("Current restarter path: " + restarterCurrent);
                        logger.Debug("Target restarter pat: " + restarterDest);

                        // A leftover restart file is removed before a new restarter is started.
                        if (File.Exists(restartPath))
                        {
                            logger.Debug("Removing restart file.");
                            File.Delete(restartPath);
                        }

                        try
                        {
                            // Running copies are killed and given 500 ms to exit before the file
                            // is overwritten, because Windows does not allow a running executable
                            // to be replaced.
                            Process.GetProcessesByName("_restarter").ToList().ForEach(p => p.Kill());
                            System.Threading.Thread.Sleep(500);
                            logger.Debug("Killed restarter.");
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Failed to kill _restarter processes.");
                        }

                        File.Copy(restarterCurrent, restarterDest, true);
                        logger.Debug("Copied file.");
                        // The path is quoted so that spaces in it stay part of a single argument.
                        Process.Start(restarterDest, "\"" + executable + "\"");
                        logger.Debug("Started process.");
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Failed to start restarter.");
                    }

                    Process.Start(updaterPath, "http://updates.example/mmremote.xml http://mirror.example/mmremote.xml");
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Failed to launch updater.");
                    // The download page is opened only if the user agrees.
                    if (System.Windows.MessageBox.Show("Could not run the auto updater." + Environment.NewLine + Environment.NewLine + "Do you want to download the update manually?", "Error during auto update", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        Process.Start(MMC.UpdateInformation?.InstallerUrl ?? "http://updates.example");
                }
            }
            else
            {
                logger.Warn("Couldn't find updater.");
                Process.Start(MMC.UpdateInformation?.InstallerUrl ?? "http://updates.example");
            }
        }

        private void MoreUpdateInformationClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("http://updates.example/History");
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Could not open the update history. You can find it manually by going to updates.example/History", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Selects the fourth tab by index, so this depends on the order of the tabs in the XAML.
        /// Both network panels are cleared as well.
        /// </summary>
        private void OnNetworkSettingsRequested()
        {
            MainTabControl.SelectedIndex = 3;
            BusyPorts.Visibility = Visibility.Collapsed;
            NetworkError.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs the status handler again so the panel that matches the current listener status
        /// reappears, for example after OnNetworkSettingsRequested hid it.
        /// </summary>
        private void MoreNetworkTroubleInformationClicked(object sender, RoutedEventArgs e)
        {
            Servers_ServerStatusChanged(MMC.Servers);
        }

        /// <summary>
        /// Makes the same panel choice as Controller_MediaMonkeyStatusChanged, but without the
        /// 30-second wait or the configured action. A MediaMonkey that is not running always gets
        /// the options panel here.
        /// </summary>
        private void MoreMediaMonkeyTroubleInformationClicked(object sender, RoutedEventArgs e)
        {
            MissingMediaMonkey.Visibility = Visibility.Collapsed;
            MediaMonkeyNotRunning.Visibility = Visibility.Collapsed;

            var running = MMC.Controller != null && MMC.Controller.MediaMonkey.IsRunning;

            if (MediaMonkeyTrouble)
                if (running)
                    MissingMediaMonkey.Visibility = Visibility.Visible;
                else
                    MediaMonkeyNotRunning.Visibility = Visibility.Visible;
        }

        private void HideAccessViolationClicked(object sender, RoutedEventArgs e)
        {
            AccessViolationTrouble = false;
        }

        private void SendAccessViolationReportClicked(object sender, RoutedEventArgs e)
        {
            AccessViolationTrouble = false;
        }

        private void TrayToggleWindowClicked(object sender, RoutedEventArgs e)
        {
            ToggleVisible();
        }

        /// <summary>
        /// The window is shown first because the confirmation dialog is owned by this window.
        /// </summary>
        private void TrayQuitApplicationClicked(object sender, RoutedEventArgs e)
        {
            ToggleVisible(true);
            CloseApplication();
        }

        private void TrayIcon_LeftClick(object sender, ExecutedRoutedEventArgs e)
        {
            ToggleVisible();
        }

        public bool AccessViolationTrouble
        {
            get { return _accessViolationTrouble; }
            set
            {
                if (value.Equals(_accessViolationTrouble)) return;
                _accessViolationTrouble = value;
                OnPropertyChanged();
            }
        }

        public bool SleepTimerStatus
        {
            get { return _sleepTimerStatus; }
            set
            {
                if (value == _sleepTimerStatus) return;
                _sleepTimerStatus = value;
                OnPropertyChanged();
            }
        }

        public string SleepTimerAction
        {
            get { return _sleepTimerAction; }
            set
            {
                if (value == _sleepTimerAction) return;
                _sleepTimerAction = value;
                OnPropertyChanged();
            }
        }

        public string SleepTimerTime
        {
            get { return _sleepTimerTime; }
            set
            {
                if (value == _sleepTimerTime) return;
                _sleepTimerTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Chooses an action from the clicked display's title and status index. For MediaMonkey, 1
        /// shows the not-running panel and 2 shows the missing panel. For Network, 1 opens the FAQ
        /// page through the shell and 2 shows the error panel. Any other combination does nothing.
        /// </summary>
        private void Help_Requested(StatusDisplay obj)
        {
            if (obj.Title == "MediaMonkey" && obj.Status == 1)
            {
                MediaMonkeyNotRunning.Visibility = Visibility.Visible;
            }
            else if (obj.Title == "MediaMonkey" && obj.Status == 2)
            {
                MissingMediaMonkey.Visibility = Visibility.Visible;
            }
            else if (obj.Title == "Network" && obj.Status == 1)
            {
                Process.Start(new ProcessStartInfo("http://www.updates.example/faq/single?entry=connect") { UseShellExecute = true });
            }
            else if (obj.Title == "Network" && obj.Status == 2)
            {
                NetworkError.Visibility = Visibility.Visible;
            }
        }

        private void MainWindow_OnStateChanged(object sender, EventArgs e)
        {
            logger.Info("WindowState" + WindowState);
        }

        private void CancelSleepTimer(object sender, RoutedEventArgs e)
        {
            MMRS.Instance.Controller.SleepTimer.Cancel();
        }

        /// <summary>
        /// If the advanced tab is being hidden while it is selected, selection moves to the first
        /// tab so a collapsed tab does not stay selected.
        /// </summary>
        private void ToggleAdvanced(object sender, RoutedEventArgs e)
        {
            tabAdvanced.Visibility = tabAdvanced.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            if (tabAdvanced.Visibility == Visibility.Visible)
                MainTabControl.SelectedItem = tabAdvanced;
            else
            {
                if (MainTabControl.SelectedItem == tabAdvanced)
                    MainTabControl.SelectedIndex = 0;
            }
        }

        private void CheckUpdateManually(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.updates.example/Version");
            // Clearing UpdateInformation drops the stored update details after the version page is
            // opened.
            MMC.UpdateInformation = null;
        }

        private void OpenTestWindowClicked(object sender, RoutedEventArgs e)
        {
            new Windows.TestWindow().Show();
        }
    }
}
