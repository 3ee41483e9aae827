/*
 * Represents a song or collection as a flat record that is built from MediaMonkey song or
 * collection objects or from JSON, and turned back into compact JSON. The static helpers format
 * raw values for display: song lengths in milliseconds become clock text, and ratings on a 0–100
 * scale become a one-decimal star value. Art identifiers are computed lazily. When none has been
 * stored, one is derived from the song ID, the shared MMRS settings and the controller's art
 * buffer. GetJson and FromJson use the same short key names, so the two stay symmetric apart from
 * the optional "ad" payload.
 */
using System;
using Newtonsoft.Json.Linq;
using MediaMonkey_Remote_Library.Helpers;
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.MediaMonkey;

namespace MediaMonkey_Remote_Library.Library
{
    public class LibraryNode : IJsonSerializable
    {
        /// <summary>
        /// Backing field for ArtID. While it is null or empty, the getter derives a value from ID
        /// instead.
        /// </summary>
        private string _artID;
        public string Title { get; set; }
        public string ID { get; set; }

        public DataType DataType { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string AlbumArtist { get; set; }
        public string Length { get; set; }
        /// <summary>
        /// Raw length in milliseconds, kept next to the formatted Length text.
        /// </summary>
        public int NumericLength { get; set; }
        public int Rating { get; set; }
        public int Index { get; set; }
        /// <summary>
        /// The fallback runs on every read, so setting an empty value restores the derived art ID
        /// rather than leaving it blank.
        /// </summary>
        public string ArtID { get => string.IsNullOrEmpty(_artID) ? DefaultArtId(ID) : _artID; set => _artID = value; }
        public JObject AdditionalData { get; set; }

        public LibraryNode()
        {
            DataType = DataType.Song;
        }

        public static int ParseRating(string r)
        {
            // Text that does not parse gives -1, which the int overload below renders as "-".
            if (int.TryParse(r, out var result))
                return result;

            return -1;
        }

        public override string ToString()
        {
            return Title + " (" + DataType.ToString() + ")";
        }

        public static string ParseRating(int rating)
        {
            // Maps 0–100 onto a 0–5 star value with one decimal, for example 90 gives "4.5" and
            // 100 gives "5.0".
            return rating == -1 ? "-" : (rating / 20f).ToString("n1");
        }

        public static string ParseTime(string t)
        {
            // Unparseable input falls back to a zero clock instead of throwing.
            if (!int.TryParse(t, out var result))
                return "00:00";
            return ParseTime(result);
        }

        public static string ParseTime(int time)
        {
            // Input is milliseconds, so it is divided by 1000 before conversion, for example
            // 185000 gives "03:05".
            var total = TimeSpan.FromSeconds(time / 1000f);

            var response = "";
            // The hours field appears only when nonzero, for example 3725000 ms gives "01:02:05".
            if (total.Hours > 0)
                response += total.Hours.ToString("D2") + ":";
            response += total.Minutes.ToString("D2") + ":";
            response += total.Seconds.ToString("D2");

            return response;
        }

        public LibraryNode(SongsDB.SDBSongIterator iter) : this(iter.Item)
        {
        }

        public LibraryNode(SongsDB.SDBSongData song)
        {
            Title = song.Title;
            Album = song.AlbumName;
            AlbumArtist = song.AlbumArtistName;
            Artist = song.ArtistName;
            ID = song.ID.ToString();
            DataType = DataType.Song;
            Length = ParseTime(song.SongLength);
            NumericLength = song.SongLength;
            Rating = song.Rating;
        }

        public LibraryNode(SongsDB.SDBSongData song, ArtBuffer buffer) : this(song)
        {
            // Seed a derived value first, then make sure the buffer holds art for this song before
            // asking it for the real ID.
            ArtID = DefaultArtId(song.ID.ToString());
            if (String.IsNullOrEmpty(buffer.ArtIdOf(song)))
                buffer.BufferArt(song);

            // If the buffer still has nothing, the ArtID getter falls back to DefaultArtId on
            // read.
            ArtID = buffer.ArtIdOf(song);
        }

        /// <summary>
        /// Returns the buffered art ID when art sending is on and the buffer knows this ID.
        /// Otherwise it returns a marker built from the ID, for example "42.-" when sending is on
        /// or "42.null" when it is off.
        /// </summary>
        private string DefaultArtId(string id)
        {
            var response = id + ".";
            if (MMRS.Instance.Settings.SendArt)
            {
                response += "-";
                var a = MMRS.Instance.Controller.ArtBuffer.ArtIdOf(id);
                if (!string.IsNullOrWhiteSpace(a))
                {
                    return a;
                }
            }
            else
            {
                response += "null";
            }
            return response;
        }

        public LibraryNode(SongsDB.SDBSongData songDataObject, int index)
        {
            DataType = DataType.Song;
            Index = index;

            // A null song yields a node that carries only its Index and the Song type.
            if (songDataObject != null)
            {
                Title = songDataObject.Title;
                Artist = songDataObject.ArtistName;
                Album = songDataObject.AlbumName;
                AlbumArtist = songDataObject.AlbumArtistName;
                Rating = songDataObject.Rating;
                Length = ParseTime(songDataObject.SongLength);
                NumericLength = songDataObject.SongLength;
                ID = songDataObject.ID.ToString();
            }
        }

        public LibraryNode(SongsDB.SDBCollection coll)
        {
            ID = coll.ID.ToString();
            Title = coll.Name;
            // Collections have no album, so the Album slot carries the collection's comment.
            Album = coll.Comment;
            DataType = DataType.Collection;
        }

        public JObject GetJson()
        {
            // Nulls become empty strings and DataType is sent as its integer value. AdditionalData
            // is not written here.
            return JObject.FromObject(new
            {
                id = ID ?? "",
                t = Title ?? "",
                dt = (int)DataType,
                al = Album ?? "",
                ar = Artist ?? "",
                r = Rating,
                l = Length ?? "",
                i = Index,
                ai = ArtID ?? "",
                nl = NumericLength,
                aa = AlbumArtist ?? "",
            });
        }

        public static LibraryNode FromJson(JObject json)
        {
            var response = new LibraryNode
            {
                ID = json.GetString("id"),
                Title = json.GetString("t"),
                DataType = (DataType)json.GetInt("dt"),
                Album = json.GetString("al"),
                Artist = json.GetString("ar"),
                Rating = json.GetInt("r"),
                Length = json.GetString("l"),
                Index = json.GetInt("i"),
                ArtID = json.GetString("ai"),
                NumericLength = json.GetInt("nl"),
                AlbumArtist = json.GetString("aa"),
                AdditionalData = json.Has("ad") ? json.Value<JObject>("ad") : null
            };
            return response;
        }
    }
}
