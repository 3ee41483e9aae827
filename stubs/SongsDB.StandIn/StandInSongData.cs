// Stands in for the player's COM server: a song (one Songs row), its artist and album names and
// its album art (the image files beside the track).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SongsDB.StandIn
{
    internal class StandInSongData : SDBSongData
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png" };

        private readonly StandInApplication _app;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public StandInSongData(StandInApplication app, string[] names, object[] row)
        {
            _app = app;
            for (var i = 0; i < names.Length; i++)
            {
                _values[names[i]] = row[i];
            }
        }

        public int ID { get => Number("ID"); set => _values["ID"] = value; }
        public string Path { get => Text("SongPath"); set => _values["SongPath"] = value; }
        public int Rating { get => Number("Rating"); set => _values["Rating"] = value; }
        public string Title => Text("SongTitle");
        public string ArtistName => Text("Artist");
        public string AlbumName => Text("Album");
        public string AlbumArtistName => Text("AlbumArtist");
        public SDBArtist Artist => new StandInName(ArtistName);
        public SDBAlbum Album => new StandInName(AlbumName);
        public string Genre => Text("Genre");
        public int Year => Number("Year") / 10000;
        public int TrackOrder => Number("TrackNumber");
        public int SongLength => Number("SongLength");
        public string OriginalTitle => Text("OriginalTitle");
        public int OriginalYear => Number("OriginalYear") / 10000;
        public string OriginalArtist => Text("OriginalArtist");
        public string OriginalLyricist => Text("OriginalLyricist");
        public string Conductor => Text("Conductor");
        public string Band => Text("Band");
        public string Author => Text("Author");
        public string Lyricist => Text("Lyricist");
        public string MusicComposer => Text("MusicComposer");
        public DateTime LastPlayed => DateTime.TryParse(Text("LastPlayed"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : default(DateTime);
        public int PlayCounter => Number("PlayCounter");
        public string Comment => Text("Comment");
        public string Mood => Text("Mood");
        public string Tempo => Text("Tempo");
        public string Occasion => Text("Occasion");
        public string Quality => Text("Quality");
        public int Bitrate => Number("Bitrate");
        public int SampleRate => Number("SampleRate");
        public string Publisher => Text("Publisher");
        public string Custom1 => Text("Custom1");
        public string Custom2 => Text("Custom2");
        public string Custom3 => Text("Custom3");
        public string Custom4 => Text("Custom4");
        public string Custom5 => Text("Custom5");
        public string Copyright => Text("Copyright");
        public string Lyrics => Text("Lyrics");

        public string SongLengthString
        {
            get
            {
                var t = TimeSpan.FromMilliseconds(SongLength);
                return t.TotalHours >= 1
                    ? $"{(int)t.TotalHours}:{t.Minutes:00}:{t.Seconds:00}"
                    : $"{t.Minutes}:{t.Seconds:00}";
            }
        }

        public SDBAlbumArtList AlbumArt
        {
            get
            {
                // Every .jpg, .jpeg and .png file in the track's folder counts, not only those
                // matching the track's name, and they are sorted ordinally. A path with no file
                // gives an empty list. Art embedded in the file's tags is never found, unlike in
                // the player.
                var files = File.Exists(Path)
                    ? Directory.GetFiles(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)))
                        .Where(f => ImageExtensions.Contains(System.IO.Path.GetExtension(f).ToLowerInvariant()))
                        .OrderBy(f => f, StringComparer.Ordinal)
                    : Enumerable.Empty<string>();
                return new StandInAlbumArtList(files.Select(f => new StandInAlbumArt(f)).ToList());
            }
        }

        /// <summary>
        /// The stand-in's files carry no tags, so the title is taken from the file name.
        /// </summary>
        public void ReadTags()
        {
            _values["SongTitle"] = System.IO.Path.GetFileNameWithoutExtension(Path);
        }

        public void UpdateDB()
        {
            // Only Rating and SongPath are written back, whereas the player's UpdateDB saves the
            // song's fields to its database. A title set by ReadTags therefore stays in this
            // object only.
            _app.StandInDatabase.Query("UPDATE Songs SET Rating = @p0, SongPath = @p1 WHERE ID = @p2", Rating, Path, ID);
        }

        /// <summary>
        /// Does nothing: the stand-in's files carry no tags.
        /// </summary>
        public void WriteTags()
        {
        }

        private string Text(string column)
        {
            return _values.TryGetValue(column, out var value) ? StandInDBIterator.AsText(value) : "";
        }

        private int Number(string column)
        {
            return int.TryParse(Text(column), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
        }
    }

    internal class StandInName : SDBArtist, SDBAlbum
    {
        public StandInName(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    internal class StandInAlbumArtList : SDBAlbumArtList
    {
        private readonly List<StandInAlbumArt> _items;

        public StandInAlbumArtList(List<StandInAlbumArt> items)
        {
            _items = items;
        }

        public int Count => _items.Count;

        public SDBAlbumArtItem this[int Index] => _items[Index];
    }

    internal class StandInAlbumArt : SDBAlbumArtItem, SDBImage
    {
        private readonly string _file;

        public StandInAlbumArt(string file)
        {
            _file = file;
        }

        public SDBImage Image => this;

        public byte[] ImageData => File.ReadAllBytes(_file);
    }
}
