/*
 * Tracks server counters: uptime since construction, bytes received and sent, art bytes, and the
 * last command time, with kilobyte views and a live count of online clients.
 */
using System;

using MediaMonkey_Remote_Library.Communication;
using MediaMonkey_Remote_Library.Communication.Client;
using System.Linq;

namespace MediaMonkey_Remote_Library
{
    public class Statistics
    {
        private readonly DateTime _startupTime;
        public TimeSpan Uptime { get { return DateTime.Now.Subtract(_startupTime); } }

        public double BytesReceived { get; set; }
        public double BytesSent { get; set; }
        public double ArtBytesSent { get; set; }

        /// <summary>
        /// DateTime.MinValue marks that no command has arrived yet, and LastCommandSummary checks
        /// for it.
        /// </summary>
        public DateTime LastCommand { get; set; } = DateTime.MinValue;
        public TimeSpan LastCommandElapsed { get { return DateTime.Now.Subtract(LastCommand); } }

        public string LastCommandSummary
        {
            get
            {
                if(LastCommand != DateTime.MinValue)
                {
                    // The elapsed seconds are shown rounded with no decimals, for example "…
                    // (42)".
                    return $"{LastCommand} ({LastCommandElapsed.TotalSeconds:n0})";
                }
                return "[No commands received yet]";
            }
        }

        /// <summary>
        /// These divide by 1000, not 1024, so 2500 bytes reads as 2.5.
        /// </summary>
        public double KiloBytesReceived { get { return this.BytesReceived / 1000; } }
        public double KiloBytesSent { get { return this.BytesSent / 1000; } }
        public double ArtKiloBytesSent { get { return this.ArtBytesSent / 1000; } }
        /// <summary>
        /// This is total sent minus art sent, so 10 KB sent with 4 KB of art gives 6.
        /// </summary>
        public double DataKiloBytesSent { get { return this.KiloBytesSent - this.ArtKiloBytesSent; } }

        public int ConnectedClients
        {
            get
            {
                // Recounted on each read from the shared MMRS instance's client list.
                return MMRS.Instance.Clients.Clients.Count(p => p.Status == RemoteClientStatus.Online);
            }
        }

        public Statistics()
        {
            this._startupTime = DateTime.Now;
        }
    }
}
