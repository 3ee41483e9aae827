/*
 * Maps the SDB player's playback controls and flags to simple properties and commands. Most
 * members read or set a player property directly; ContinuousPlayback is the player's repeat flag,
 * and Balance turns panning into a -100..100 scale. Previous and RealPrevious wrap from the first
 * track to the last when repeat is on.
 */
using System.Windows;

namespace MediaMonkey_Remote_Library.MediaMonkey
{
    public class PlayControls
    {
        private readonly Controller _controller;

        public bool IsPlaying
        {
            get
            {
                return _controller.SDBA.Player.isPlaying;
            }
        }

        public bool IsPaused
        {
            get
            {
                return _controller.SDBA.Player.isPaused;
            }
        }

        public bool IsAutoDJ 
        { 
            get 
            {
                return _controller.SDBA.Player.isAutoDJ;
            }
            set
            { 
                _controller.SDBA.Player.isAutoDJ = value;
            }
        }

        public bool StopAfterCurrent
        {
            get
            {
                return _controller.SDBA.Player.StopAfterCurrent;
            }
            set
            {
                _controller.SDBA.Player.StopAfterCurrent = value;
            }
        }

        public bool ContinuousPlayback
        {
            get
            {
                return _controller.SDBA.Player.isRepeat;
            }
            set
            {
                _controller.SDBA.Player.isRepeat = value;
            }
        }

        public bool Shuffle
        {
            get
            {
                return _controller.SDBA.Player.isShuffle;
            }
            set
            {
                _controller.SDBA.Player.isShuffle = value;
            }
        }
                
        public int Balance
        {
            get
            {
                // Panning is scaled by 100 and truncated toward zero, e.g. 0.257 gives 25 and -0.5
                // gives -50.
                return (int) (_controller.SDBA.Player.Panning * 100);
            }
            set
            {
                // Out-of-range values are clamped, e.g. 150 becomes 100 and is stored as panning
                // 1.0.
                if (value < -100)
                    value = -100;
                if (value > 100)
                    value = 100;
                _controller.SDBA.Player.Panning = (double) value / 100d;
            }
        }

        public PlayControls(Controller c)
        {
            _controller = c;
        }

        public void Play()
        {
            // Skips the call while already playing unpaused, so Play never restarts the current
            // track.
            if (!IsPlaying || IsPaused)
            {
                _controller.SDBA.Player.Play();
            }
        }

        public void Pause()
        {
            _controller.SDBA.Player.Pause();
        }

        public void TogglePlay()
        {
            // Decides on IsPlaying alone, not on IsPaused.
            if (IsPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        public void ToggleShuffle()
        {
            Shuffle = !Shuffle;
        }

        public void ToggleContinuous()
        {
            ContinuousPlayback = !ContinuousPlayback;
        }

        public void ToggleAutoDJ()
        {
            IsAutoDJ = !IsAutoDJ;
        }

        public void Next()
        {
            _controller.SDBA.Player.Next();
        }

        public void Previous()
        {
            // With repeat on, stepping back from the first track selects the last track of
            // CurrentSongList by setting the index.
            if (_controller.SDBA.Player.CurrentSongIndex == 0 && _controller.SDBA.Player.isRepeat)
            {
                _controller.SDBA.Player.CurrentSongIndex = _controller.SDBA.Player.CurrentSongList.Count - 1;
                return;
            }
            _controller.SDBA.Player.Previous();
        }

        public void RealPrevious()
        {
            if (_controller.SDBA.Player.CurrentSongIndex == 0 && _controller.SDBA.Player.isRepeat)
            {
                _controller.SDBA.Player.CurrentSongIndex = _controller.SDBA.Player.CurrentSongList.Count - 1;
                return;
            }
            // Steps the index back by one instead of calling the player's Previous; at index 0
            // without repeat this sets the index to -1.
            _controller.SDBA.Player.CurrentSongIndex--;
        }

        public void Stop()
        {
            _controller.SDBA.Player.Stop();
        }
    }
}
