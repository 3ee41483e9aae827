/*
 * COM interface for one track's data: tags, file path, length, play statistics, album art and
 * lyrics, plus the ReadTags, UpdateDB and WriteTags calls.
 */
using System;
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("7F660E69-B3CB-4023-988A-55452D8959D1")]
    public interface SDBSongData
    {
        /// <summary>
        /// ArtBuffer keys buffered art by this ID as text. A text starting with "-", that is a
        /// negative ID, is looked up in NowPlaying's NonDbTracks instead of the database.
        /// </summary>
        int ID { get; set; }
        string Path { get; set; }
        int Rating { get; set; }
        string Title { get; }
        string ArtistName { get; }
        string AlbumName { get; }
        string AlbumArtistName { get; }
        SDBArtist Artist { get; }
        SDBAlbum Album { get; }
        string Genre { get; }
        int Year { get; }
        int TrackOrder { get; }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        int SongLength { get; }

        /// <summary>
        /// SongLength above counts milliseconds, so 215000 is 3:35.
        /// </summary>
        string SongLengthString { get; }
        string OriginalTitle { get; }
        int OriginalYear { get; }
        string OriginalArtist { get; }
        string OriginalLyricist { get; }
        string Conductor { get; }
        string Band { get; }
        string Author { get; }
        string Lyricist { get; }
        string MusicComposer { get; }
        DateTime LastPlayed { get; }
        int PlayCounter { get; }
        string Comment { get; }
        string Mood { get; }
        string Tempo { get; }
        string Occasion { get; }
        string Quality { get; }
        int Bitrate { get; }
        int SampleRate { get; }
        string Publisher { get; }
        string Custom1 { get; }
        string Custom2 { get; }
        string Custom3 { get; }
        string Custom4 { get; }
        string Custom5 { get; }
        string Copyright { get; }
        /// <summary>
        /// MiniLyrics returns this, with an empty string in place of null.
        /// </summary>
        string Lyrics { get; }
        /// <summary>
        /// ArtBuffer hashes the first picture's ImageData to form the song's art ID.
        /// </summary>
        SDBAlbumArtList AlbumArt { get; }

        void ReadTags();
        void UpdateDB();
        void WriteTags();
    }
}
