/*
 * Holds the single server object, which owns the settings, statistics, client list, player
 * controller, request translator and listeners. It is built on the first read of Instance and
 * starts listening at once. Answers to server commands are passed on to the translator, which was
 * given the controller. The update check downloads XML, compares its version with the assembly's
 * and raises PropertyChanged for the window. Quitting raises Disposing, on the UI thread when a
 * handler for UiThreadRequested exists, then stops the listeners and ends the process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using MediaMonkey_Remote_Library.Communication.Client;
using MediaMonkey_Remote_Library.Communication.Network;
using MediaMonkey_Remote_Library.Communication.Server;
using MediaMonkey_Remote_Library.Communication.Translators;
using MediaMonkey_Remote_Library.MediaMonkey;
using MediaMonkey_Remote_Library.Settings;
using NLog;

namespace MediaMonkey_Remote_Library
{
    /// <summary>
    /// The server: settings, statistics, clients, the player's controller, the translator and the
    /// listeners. Made on first use of Instance.
    /// </summary>
    public class MMRS : INotifyPropertyChanged
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Serializes the first construction. Monitor locks are reentrant, so a read of Instance on
        /// the same thread during construction doesn't block, and it gets the object already
        /// stored.
        /// </summary>
        private static readonly object InstanceLock = new object();
        /// <summary>
        /// Set at the very start of the constructor, before any part is built.
        /// </summary>
        private static MMRS _instance;

        private UpdateInformation _updateInformation;
        private bool _updateAvailable;

        /// <summary>
        /// Protocol version sent as "cv" in requests, as the sleep timer does.
        /// </summary>
        public const int CommunicationVersion = 12;

        public static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public static string SimpleVersion
        {
            get
            {
                var v = Assembly.GetExecutingAssembly().GetName().Version;
                return v.Major + "." + v.Minor;
            }
        }

        public static MMRS Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    // The constructor stores itself in _instance, so a later call returns that
                    // object rather than building another.
                    return _instance ?? new MMRS();
                }
            }
        }

        public Config Settings { get; private set; }
        public Statistics Stats { get; private set; }
        public ClientManager Clients { get; private set; }
        public Controller Controller { get; private set; }
        public RequestTranslator Translator { get; private set; }
        public ServerHandler Servers { get; private set; }

        public UpdateInformation UpdateInformation
        {
            get => _updateInformation;
            set
            {
                // UpdateInformation doesn't override Equals, so this compares references: a new
                // object with the same values still counts as a change.
                if (Equals(value, _updateInformation)) return;
                _updateInformation = value;
                OnPropertyChanged();
            }
        }

        public bool UpdateAvailable
        {
            get => _updateAvailable;
            set
            {
                if (value == _updateAvailable) return;
                _updateAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Asks to show (true), hide (false) or toggle (null) the main window.
        /// </summary>
        public event Action<bool?> ToggleMainForm;

        /// <summary>
        /// Asks to run the action on the UI thread.
        /// </summary>
        public event Action<Action> UiThreadRequested;

        /// <summary>
        /// Raised by Quit before the listeners stop and the process exits.
        /// </summary>
        public event Action<MMRS> Disposing;

        public event PropertyChangedEventHandler PropertyChanged;

        private MMRS()
        {
            // Stored first: the controller and the art code read Instance while they are built.
            _instance = this;
            Settings = Config.Load();
            Stats = new Statistics();
            Clients = new ClientManager();
            Controller = new Controller();
            // The translator takes the controller, so the controller must be built first.
            Translator = new RequestTranslator(Controller);
            Servers = new ServerHandler();
            // Listening starts last, once every other part exists.
            Servers.StartListenServers();
        }

        /// <summary>
        /// Reads the update file of the settings and offers its version when it is newer; when not
        /// silent, the main window is shown for it. A failed check changes nothing.
        /// </summary>
        public async Task RunUpdateCheckAsync(bool silent)
        {
            try
            {
                string text;
                using (var client = new WebClient())
                {
                    // Any failure from here on (network, malformed XML, a missing or unparsable
                    // version) is caught below and only logged, leaving the update state
                    // unchanged.
                    text = await client.DownloadStringTaskAsync(Settings.UpdateUrl);
                }
                var root = XDocument.Parse(text).Root;
                var offered = new UpdateInformation { Version = (string)root.Element("version"), InstallerUrl = (string)root.Element("url") };
                if (new Version(offered.Version) <= new Version(Version)) return;

                // UpdateInformation is set before UpdateAvailable, so a handler of the second
                // change already sees the offer.
                UpdateInformation = offered;
                UpdateAvailable = true;
                if (!silent)
                {
                    // true asks to show the main window rather than toggle it.
                    ToggleMainForm?.Invoke(true);
                }
            }
            catch (Exception e)
            {
                logger.Warn(e, "Update check failed.");
            }
        }

        public void ServerCommandAnswered(string scid, NetworkRequest req)
        {
            Translator.ServerCommandAnswered(scid, req);
        }

        public void Quit(object sender, EventArgs e)
        {
            logger.Info("Quitting.");
            // Disposing goes through the UI thread when a handler for UiThreadRequested exists;
            // otherwise it runs on the calling thread.
            Action dispose = () => Disposing?.Invoke(this);
            if (UiThreadRequested != null)
            {
                UiThreadRequested(dispose);
            }
            else
            {
                dispose();
            }
            Servers.StopListenServers();
            // Ends the process with exit code 0, so nothing after this call runs.
            Environment.Exit(0);
        }

        public void Restart(string reason)
        {
            logger.Warn("Restarting: " + reason);
            // The new process is started before this one stops its listeners and exits.
            Process.Start(Assembly.GetEntryAssembly().Location);
            Quit(this, EventArgs.Empty);
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// An update offered by the update file.
    /// </summary>
    public class UpdateInformation
    {
        /// <summary>
        /// A string System.Version must parse; RunUpdateCheckAsync compares it with the assembly's
        /// version.
        /// </summary>
        public string Version { get; set; }
        public string InstallerUrl { get; set; }
    }
}
