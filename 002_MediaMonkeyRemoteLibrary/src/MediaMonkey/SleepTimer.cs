/*
 * Keeps one pending command: setting a new time disposes the earlier timer, and a one-shot
 * System.Threading.Timer calls Execute on a thread-pool thread. Execute first cancels, then sends
 * the command through the server's translator as a request built from JSON.
 */
using System;
using System.Threading;
using MediaMonkey_Remote_Library.Communication;
using MediaMonkey_Remote_Library.Communication.Network;
using Newtonsoft.Json.Linq;
using NLog;

namespace MediaMonkey_Remote_Library.MediaMonkey
{
    /// <summary>
    /// Carries out one command at a set time, as a request of its own through the translator.
    /// </summary>
    public class SleepTimer
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private Timer _timer;

        public bool IsActive { get; private set; }
        public DateTime ActionTime { get; private set; }
        public Commands Command { get; private set; }

        public event Action<SleepTimer> TimerStatusChanged;
        public event Action<SleepTimer> TimerExecuted;

        public void SetTimer(DateTime time, Commands command)
        {
            _timer?.Dispose();
            ActionTime = time;
            Command = command;
            IsActive = true;
            var due = time - DateTime.Now;
            // A time already past gives a zero delay, so the command runs at once; the infinite
            // period makes it fire only once. Set at 22:00 for 22:30, the delay is 30 minutes.
            _timer = new Timer(Execute, null, due < TimeSpan.Zero ? TimeSpan.Zero : due, Timeout.InfiniteTimeSpan);
            logger.Info("Sleep timer set: " + command + " at " + time + ".");
            TimerStatusChanged?.Invoke(this);
        }

        public void Cancel()
        {
            _timer?.Dispose();
            _timer = null;
            IsActive = false;
            TimerStatusChanged?.Invoke(this);
        }

        private void Execute(object state)
        {
            logger.Info("Sleep timer runs " + Command + ".");
            // Cancel runs first, so IsActive is already false and TimerStatusChanged has been
            // raised before the command runs.
            Cancel();
            var req = NetworkRequest.Deserialize(new JObject
            {
                ["c"] = (int)Command,
                ["cv"] = MMRS.CommunicationVersion,
                ["nr"] = true
            }.ToString());
            MMRS.Instance.Translator.Translate(req);
            TimerExecuted?.Invoke(this);
        }
    }
}
