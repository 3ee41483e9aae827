/*
 * Holds one connection to MediaMonkey through its COM automation object and builds the feature
 * controllers that share it. Each controller receives this instance and reaches MediaMonkey
 * through SDBA. The constructor builds them in a fixed order, and LookForMediaMonkey runs partway
 * through to attach SDBA. MediaMonkeyStatus is re-evaluated whenever SDBA is replaced or an access
 * check fails, and MediaMonkeyStatusChanged is raised only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MediaMonkey_Remote_Library.Helpers;
using MediaMonkey_Remote_Library.Library;
using NLog;
using SongsDB;

namespace MediaMonkey_Remote_Library.MediaMonkey
{
    public class Controller
    {
        /// <summary>
        /// Collects every exception thrown during construction, so callers can see which
        /// controllers are missing while the rest still work.
        /// </summary>
        public List<Exception> ConstructorExceptions { get; set; }

        public DbHelper  Db { get; set; }

        /// <summary>
        /// Replaces the COM object with a fresh instance created from MediaMonkey's class ID; the
        /// SDBA setter then re-checks the status.
        /// </summary>
        public void Reconnect()
        {
            SDBA = (SDBApplication)Activator.CreateInstance(
                Marshal.GetTypeFromCLSID(new Guid("148F7BB6-4943-4C53-8E30-0F9115D30283")));
        }

        /// <summary>
        /// Each step has its own try/catch, so one failure leaves only that property null and
        /// construction continues.
        /// </summary>
        public Controller()
        {
            ConstructorExceptions = new List<Exception>();
            logger.Debug("MM");
            try
            {
                MediaMonkey = new MediaMonkey();
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to initialize MediaMonkey process controller.");
                ConstructorExceptions.Add(e);
            }

            logger.Debug("DB");
            try
            {
                Db = new DbHelper(this);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to initialize database helper.");
                ConstructorExceptions.Add(e);
            }

            logger.Debug("NP");
            try
            {
                // NowPlaying is built before LookForMediaMonkey runs, because that method calls
                // NowPlaying.InvalidatePlaylist when MediaMonkey is not running.
                NowPlaying = new NowPlaying(this);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to initialize NP controller.");
                ConstructorExceptions.Add(e);
            }

            try
            {
                // LookForMediaMonkey contains no await, so it finishes synchronously; Wait only
                // blocks on the completed task and rethrows any failure wrapped in an
                // AggregateException.
                LookForMediaMonkey().Wait();
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to find MediaMonkey.");
                ConstructorExceptions.Add(e);
            }

            logger.Debug("P");
            try
            {
                Player = new PlayControls(this);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to initialize P controller.");
                ConstructorExceptions.Add(e);
            }

            logger.Debug("DO");
            try
            {
                Disc = new DiscOperations(this);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to initialize DO controller.");
                ConstructorExceptions.Add(e);
            }

            logger.Debug("V");
            try
            {
                Volume = new VolumeOperations(this);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to initialize volume controller.");
                ConstructorExceptions.Add(e);
            }

            logger.Debug("L");
            try
            {
                Library = new Library.Library(this);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to initialize library controller.");
                ConstructorExceptions.Add(e);
            }
            
            logger.Debug("AB");
            try
            {
                ArtBuffer = new ArtBuffer(this);
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to initialize art buffer.");
                ConstructorExceptions.Add(e);
            }

            logger.Debug("ST");

            try
            {
                SleepTimer = new SleepTimer();
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to initialize sleep timer.");
                ConstructorExceptions.Add(e);
            }
        }

        /// <summary>
        /// ArtBuffer is null if its construction failed, so the call is skipped in that case.
        /// </summary>
        public void InvalidateBufferedAlbumArt()
        {
            ArtBuffer?.Invalidate();
        }


        /// <summary>
        /// Checks if the program currently has an active connection, also updates the status to "RunningAndConnected" on success.
        /// </summary>
        public bool HasMMAccess()
        {
            if (SDBA == null) return false;
            try
            {
                bool ret = SDBA.IsRunning;
                // This line runs whenever the property read returns, whatever its value.
                MediaMonkeyStatus = MediaMonkeyStatus.RunningAndConnected;
                return ret;
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to find MM");
                CheckMediaMonkeyStatus();
                return false;
            }
        }

        /// <summary>
        /// First checks the process through MediaMonkey.IsRunning, then the COM object. If the COM
        /// read throws, the status keeps its previous value.
        /// </summary>
        public void CheckMediaMonkeyStatus()
        {
            if (!MediaMonkey.IsRunning)
            {
                MediaMonkeyStatus = MediaMonkeyStatus.NotRunning;
                return;
            }

            try
            {
                bool ret = (_sdba != null && _sdba.IsRunning);
                MediaMonkeyStatus = ret ? MediaMonkeyStatus.RunningAndConnected : MediaMonkeyStatus.RunningButNotConnected;
            }
            catch (Exception e)
            {
                logger.Error(e, "Failed to check MM status");
            }
        }

        /// <summary>
        /// Connects only when the process is running and the current object fails HasMMAccess. The
        /// final CheckMediaMonkeyStatus and HasMMAccess calls settle the status after the attempt.
        /// </summary>
        public async Task LookForMediaMonkey()
        {
            logger.Debug("SDBA");
            if (!MediaMonkey.IsRunning)
            {
                logger.Warn("MediaMonkey is not running.");
                NowPlaying.InvalidatePlaylist();
                CheckMediaMonkeyStatus();
                return;
            }

            logger.Debug("MediaMonkey is running, attempting to connect.");

            if (!HasMMAccess())
            {
                try
                {
                    logger.Debug("Initializing Controller ...");


                    // Clearing SDBA first makes the next assignment differ from the stored value.
                    // Because of that, the setter's status check always runs for the new object.
                    SDBA = null;
                    SDBA = (SDBApplication)Activator.CreateInstance(
                        Marshal.GetTypeFromCLSID(new Guid("148F7BB6-4943-4C53-8E30-0F9115D30283")));

                    // Connection failures are logged by the catch below and are not rethrown, so
                    // the caller continues with SDBA unset.
                    if (SDBA == null)
                        throw new TimeoutException("MM Connection timeout!");
                    logger.Info("Connected to MediaMonkey version " + SDBA.VersionString);
                }
                catch (Exception e)
                {
                    logger.Error(e, "Init error");
                }
            }

            CheckMediaMonkeyStatus();

            if (!HasMMAccess())
            {
                logger.Warn("SDBA still null!");
            }

        }

        /// <summary>
        /// Shared across all instances; NLog names it after this class.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public event Action<Controller> LaunchUpdateRequested;

        /// <summary>
        /// Public, so other components can request an update launch through this controller.
        /// </summary>
        public virtual void OnLaunchUpdateRequested()
        {
            LaunchUpdateRequested?.Invoke(this);
        }

        private MediaMonkeyStatus _mediaMonkeyStatus;
        private SDBApplication _sdba;

        public SDBApplication SDBA
        {
            get => _sdba;
            set
            {
                // Assigning the same reference again is ignored, so no status check and no event
                // follow.
                if (_sdba == value) return;
                _sdba = value;
                CheckMediaMonkeyStatus();
            }
        }

        public MediaMonkeyStatus MediaMonkeyStatus
        {
            get => _mediaMonkeyStatus;
            set
            {
                // Repeated assignments of the same status raise no event, so handlers see only
                // real transitions.
                if (_mediaMonkeyStatus == value) return;
                _mediaMonkeyStatus = value;
                OnMediaMonkeyStatusChanged();
            }
        }

        public NowPlaying NowPlaying { get; private set; }
        public Library.Library Library { get; private set; }
        public PlayControls Player { get; private set; }
        public DiscOperations Disc { get; private set; }
        public VolumeOperations Volume { get; private set; }
        public MediaMonkey MediaMonkey { get; private set; }
        public ArtBuffer ArtBuffer { get; private set; }
        public SleepTimer SleepTimer { get; private set; }

        public event Action<Controller> MediaMonkeyStatusChanged;

        protected virtual void OnMediaMonkeyStatusChanged()
        {
            MediaMonkeyStatusChanged?.Invoke(this);
        }

        /// <summary>
        /// Converts the player's fractional volume to a percentage: a value of 0.555 reads as 55
        /// (the cast truncates), and writing 75 stores 0.75. The getter returns 0 while no COM
        /// object is attached.
        /// </summary>
        public int MediaMonkeyVolume
        {
            get => _sdba == null ? 0 : (int)(_sdba.Player.Volume * 100.0);
            set => _sdba.Player.Volume = value / 100.0;
        }
    }
}
