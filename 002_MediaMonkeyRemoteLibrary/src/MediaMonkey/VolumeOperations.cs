using System;
using NAudio.CoreAudioApi;
using NLog;

namespace MediaMonkey_Remote_Library.MediaMonkey
{
    /// <summary>
    /// The player's volume and the system's, both 0 to 100.
    /// </summary>
    public class VolumeOperations
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly Controller _controller;

        public VolumeOperations(Controller controller)
        {
            _controller = controller;
        }

        public int MediaMonkeyVolume
        {
            get => _controller.MediaMonkeyVolume;
            set => _controller.MediaMonkeyVolume = value;
        }

        /// <summary>
        /// The default audio output's master volume; -1 when no output device can be opened.
        /// Setting it then throws.
        /// </summary>
        public int SystemVolume
        {
            get
            {
                try
                {
                    return (int)Math.Round(DefaultOutput().MasterVolumeLevelScalar * 100);
                }
                catch (Exception e)
                {
                    logger.Debug("Couldn't read the system volume: " + e.Message);
                    return -1;
                }
            }
            set => DefaultOutput().MasterVolumeLevelScalar = Math.Max(0, Math.Min(100, value)) / 100f;
        }

        private static AudioEndpointVolume DefaultOutput()
        {
            return new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).AudioEndpointVolume;
        }
    }
}
