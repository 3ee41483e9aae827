using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using MediaMonkey_Remote_Library;
using MediaMonkey_Remote_Library.Communication.Server;
using MediaMonkey_Remote_Library.MediaMonkey;
using MediaMonkey_Remote_Server_2.Annotations;

namespace MediaMonkey_Remote_Server.Controls
{
    /// <summary>
    /// The player and network status as indexes for StatusDisplay tiles (0 good, 1 and 2 trouble).
    /// </summary>
    public partial class RemoteStatus : INotifyPropertyChanged
    {
        private int _statusIndexMm;
        private int _statusIndexNet;

        public event Action<StatusDisplay> HelpRequested;

        /// <summary>
        /// 0 running and connected, 1 not running, 2 running but not connected.
        /// </summary>
        public int StatusIndexMm
        {
            get => _statusIndexMm;
            private set
            {
                if (value == _statusIndexMm) return;
                _statusIndexMm = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 0 listening with a client online, 1 listening with no client, 2 not listening.
        /// </summary>
        public int StatusIndexNet
        {
            get => _statusIndexNet;
            private set
            {
                if (value == _statusIndexNet) return;
                _statusIndexNet = value;
                OnPropertyChanged();
            }
        }

        public RemoteStatus()
        {
            InitializeComponent();

            var mmrs = MMRS.Instance;
            if (mmrs == null)
                return;

            mmrs.Controller.MediaMonkeyStatusChanged += c => Refresh();
            mmrs.Servers.ServerStatusChanged += s => Refresh();
            // No event reports clients coming and going, so the count is polled.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (s, e) => Refresh();
            timer.Start();
            Refresh();
        }

        /// <summary>
        /// The status events may come from any thread; the indexes are set on the UI thread.
        /// </summary>
        private void Refresh()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(Refresh));
                return;
            }

            var mmrs = MMRS.Instance;
            switch (mmrs.Controller.MediaMonkeyStatus)
            {
                case MediaMonkeyStatus.RunningAndConnected:
                    StatusIndexMm = 0;
                    break;
                case MediaMonkeyStatus.NotRunning:
                    StatusIndexMm = 1;
                    break;
                default:
                    StatusIndexMm = 2;
                    break;
            }

            var listening = mmrs.Servers.TcpStatus == ListenerStatus.Ok;
            StatusIndexNet = listening && mmrs.Stats.ConnectedClients > 0 ? 0 : listening ? 1 : 2;
        }

        private void Tile_HelpRequested(StatusDisplay tile)
        {
            HelpRequested?.Invoke(tile);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
