using System.Collections.Generic;
using System.Linq;
using SongsDB;

namespace MediaMonkey_Remote_Library.MediaMonkey
{
    public partial class NowPlaying
    {
        private List<int> _bufferedPlaylist = new List<int>();
        private SDBApplication _hookedSdba;

        /// <summary>
        /// Keeps the buffered queue in step with the player's and gives it a new GUID when it
        /// changed (always when forced). Does nothing while there is no player.
        /// </summary>
        public void RefreshPlaylist(bool force)
        {
            var sdba = _controller.SDBA;
            if (sdba == null) return;

            if (_hookedSdba != sdba)
            {
                sdba.OnNowPlayingModified += SDBA_OnNowPlayingModified;
                _hookedSdba = sdba;
            }

            var ids = GetPlaylistIDs().ToList();
            if (force || string.IsNullOrEmpty(_bufferedPlaylistGUID) || !ids.SequenceEqual(_bufferedPlaylist))
            {
                _bufferedPlaylist = ids;
                CreateNewPlaylistGUID();
            }
        }
    }
}
