using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MediaMonkey_Remote_Library.Library;
using SongsDB;

namespace MediaMonkey_Remote_Library.MediaMonkey
{
    /// <summary>
    /// The tracks' pictures. A song's art ID is "&lt;songId&gt;.&lt;short hash of the picture&gt;",
    /// or "&lt;songId&gt;.null" when the track has none, so a client can cache pictures by ID.
    /// </summary>
    public class ArtBuffer
    {
        private readonly Controller _controller;
        private readonly Dictionary<string, string> _artIds = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> _pictures = new Dictionary<string, byte[]>();

        public ArtBuffer(Controller controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// The buffered art ID of the song, or null when it wasn't buffered yet.
        /// </summary>
        public string ArtIdOf(SDBSongData song)
        {
            return ArtIdOf(song.ID.ToString());
        }

        public string ArtIdOf(string songId)
        {
            lock (_artIds)
            {
                return _artIds.TryGetValue(songId, out var artId) ? artId : null;
            }
        }

        /// <summary>
        /// Reads the track's first picture through the player and buffers it.
        /// </summary>
        public void BufferArt(SDBSongData song)
        {
            var art = song.AlbumArt;
            var picture = art != null && art.Count > 0 ? art[0].Image?.ImageData : null;
            var hash = "null";
            if (picture != null)
            {
                using (var md5 = MD5.Create())
                {
                    hash = string.Concat(md5.ComputeHash(picture).Take(4).Select(b => b.ToString("x2")));
                }
            }
            lock (_artIds)
            {
                _artIds[song.ID.ToString()] = song.ID + "." + hash;
                if (picture != null)
                {
                    _pictures[hash] = picture;
                }
            }
        }

        public Bitmap this[SDBSongData song]
        {
            get
            {
                if (song == null) return null;
                if (ArtIdOf(song) == null)
                {
                    BufferArt(song);
                }
                return this[ArtIdOf(song)];
            }
        }

        /// <summary>
        /// The current picture of the song the art ID names, loaded when it isn't buffered; null
        /// when the song or its picture doesn't exist.
        /// </summary>
        public Bitmap this[string artId]
        {
            get
            {
                var songId = artId.Split('.')[0];
                if (ArtIdOf(songId) == null)
                {
                    var song = songId.StartsWith("-")
                        ? _controller.NowPlaying.NonDbTracks.TryGetValue(songId, out var track) ? track : null
                        : SDBLibrary.GetSongDataObjectFromSongID(_controller, songId);
                    if (song == null) return null;
                    BufferArt(song);
                }
                lock (_artIds)
                {
                    return _pictures.TryGetValue(_artIds[songId].Split('.')[1], out var picture) ? new Bitmap(new MemoryStream(picture)) : null;
                }
            }
        }

        public void Invalidate()
        {
            lock (_artIds)
            {
                _artIds.Clear();
                _pictures.Clear();
            }
        }
    }
}
