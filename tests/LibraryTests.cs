/*
 * Exercises library browsing, search, playlists, ratings, lyrics, album art and equalizer presets.
 * Each test sends requests over the shared ServerFixture connection and checks the JSON answers
 * against the library that fixture seeds. Answers are read by short keys: "d" holds the data list,
 * "t" a title, "id" an identifier, "count" a total and "m" a message. All classes in the "server"
 * collection share one server and database. Changes made here, such as tracks added to Road trip,
 * the new Mix playlist or the rating of track 4, stay in place for every test that runs
 * afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaMonkey_Remote_Library.Communication;
using MediaMonkey_Remote_Library.Enums;
using Newtonsoft.Json.Linq;
using Xunit;
using static MediaMonkey_Remote_Library.Tests.ServerFixture;

namespace MediaMonkey_Remote_Library.Tests
{
    /// <summary>
    /// Joining the "server" collection gives this class the single ServerFixture, and xUnit does
    /// not run it in parallel with the other classes that talk to the same server.
    /// </summary>
    [Collection("server")]
    public class LibraryTests
    {
        private readonly ServerFixture _server;

        /// <summary>
        /// xUnit passes in the collection's shared fixture, so every test gets a fresh LibraryTests
        /// but the same server and TCP connection.
        /// </summary>
        public LibraryTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void RootListsEveryBranch()
        {
            var root = _server.AskOk(Commands.GetRootLibraryNodes);

            Assert.Equal(12, (int)root["count"]);
            // Single fails unless exactly one branch is titled Years, so a duplicated or renamed
            // branch is caught as well as a wrong range in "ar".
            Assert.Equal("From 1959 to 1997", (string)root["d"].Single(p => (string)p["t"] == "Years")["ar"]);
        }

        [Fact]
        public void BrowsingGoesFromArtistToAlbumToTracks()
        {
            // ID "-1" asks for the top level of the Artist type. Assert.Equal on the arrays checks
            // the order as well as the members.
            var artists = _server.Contents(DataType.Artist, "-1");
            Assert.Equal(new[] { "The Beatles", "Björk", "Miles Davis" }, Titles(artists));

            // The same Artist type with a concrete ID goes one level down and lists that artist's
            // albums, with the year appended to the album title.
            var albums = _server.Contents(DataType.Artist, "2");
            Assert.Equal(new[] { "Kind of Blue (1959)" }, Titles(albums));

            // The album ID is taken from the previous answer rather than hard-coded. The next
            // level is asked for with the ArtistAlbum type, not Album.
            var tracks = _server.Contents(DataType.ArtistAlbum, (string)albums["d"][0]["id"]);
            Assert.Equal(2, (int)tracks["count"]);
            Assert.Equal(new[] { "So What", "Blue in Green" }, Titles(tracks));
        }

        [Fact]
        public void YearsAreCountedNotTheFirstYear()
        {
            // The Years node's "count" is the number of distinct years (3), not the first year of
            // the "From 1959 to 1997" range shown at the root.
            Assert.Equal(3, (int)_server.Contents(DataType.Year, "-1")["count"]);
        }

        [Fact]
        public void SearchFindsTracksAndArtists()
        {
            // Search terms travel in "additional", and "type" selects what is searched. "what"
            // finds "So What", so titles match on a part of the value regardless of case.
            var tracks = _server.Contents(DataType.Search, "search", new JObject { ["type"] = (int)SearchType.Tracks, ["title"] = "what" });
            Assert.Equal(new[] { "So What" }, Titles(tracks));
            // "filename" matches against the file name rather than the title: come_together
            // appears only in the file the fixture writes, never in the title "Come Together".
            var byFile = _server.Contents(DataType.Search, "search", new JObject { ["type"] = (int)SearchType.Tracks, ["filename"] = "come_together" });
            Assert.Equal(new[] { "Come Together" }, Titles(byFile));

            // An Artists search returns artist nodes; "beat" must match exactly one of them.
            var artists = _server.Contents(DataType.Search, "search", new JObject { ["type"] = (int)SearchType.Artists, ["artist"] = "beat" });
            Assert.Equal(1, (int)artists["count"]);
            Assert.Equal(new[] { "The Beatles" }, Titles(artists));
        }

        [Fact]
        public void FilesOfAComputerFolderKeepTheirIds()
        {
            // A file that exists only on disk, with a comma in its name, is played by folder path.
            // It is written empty because only its name is checked.
            var folder = Path.Combine(_server.Folder, "loose");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Rain, Again.mp3"), "");
            // ComputerFolder nodes are addressed by the numeric type sent as a string, with the
            // folder path as the ID.
            var computerFolder = ((int)DataType.ComputerFolder).ToString();

            _server.AskOk(Commands.PlayLibraryNode, computerFolder, folder);
            // The now-playing entry at index 0 takes its title from the file name without the
            // extension.
            var first = _server.AskOk(Commands.GetMutlipleSongDetailsByIndex, "0")["d"][0];
            Assert.Equal("Rain, Again", (string)first["t"]);
            // Playing the same folder a second time must give the same file the same ID, so the
            // IDs of folder files are not issued anew on each play.
            _server.AskOk(Commands.PlayLibraryNode, computerFolder, folder);
            Assert.Equal((string)first["id"], (string)_server.AskOk(Commands.GetMutlipleSongDetailsByIndex, "0")["d"][0]["id"]);

            // Selecting the folder as a child of the fixture's root folder plays only that
            // selection through PlayLibraryNodes, and the message counts its one file.
            Assert.Equal("Cleared playlist, added 1 tracks.", _server.PlayNodes(DataType.ComputerFolder, _server.Folder, (DataType.ComputerFolder, folder)));
        }

        [Fact]
        public void PlaylistsTakeTracks()
        {
            // Assert.Subset takes the listed names as the superset. Playlists created by other
            // tests, such as Mix or Saved queue, therefore don't break it.
            Assert.Subset(Titles(_server.AskOk(Commands.GetPlaylists)).ToHashSet(), new HashSet<string> { "Favourites", "Road trip" });

            // A node list holding one Album with ID "1", which contributes two tracks.
            var album = new JArray(new JObject { ["t"] = (int)DataType.Album, ["i"] = "1" });
            // "pId" names an existing playlist by its numeric ID, and the answer message reports
            // how many tracks were added and the playlist's title.
            var added = _server.AskOk(new JObject { ["c"] = (int)Commands.AddToPlaylist, ["pId"] = 2, ["nodes"] = album });
            Assert.Equal("Added 2 tracks to the playlist 'Road trip'.", (string)added["m"]);
            // The exact listing also shows that Road trip held nothing else before this add.
            Assert.Equal(new[] { "Come Together", "Something" }, Titles(_server.Contents(DataType.Playlist, "2")));

            // With "new" instead of "pId", a playlist of that name is created and then filled. Its
            // ID is looked up by title, and Single requires the name to be unique.
            _server.AskOk(new JObject { ["c"] = (int)Commands.AddToPlaylist, ["new"] = "Mix", ["nodes"] = album });
            var mix = _server.AskOk(Commands.GetPlaylists)["d"].Single(p => (string)p["t"] == "Mix");
            Assert.Equal(2, (int)_server.Contents(DataType.Playlist, (string)mix["id"])["count"]);
        }

        [Fact]
        public void RatingIsSavedAndShownInTheDetails()
        {
            // The arguments are the rating value first, then the track ID.
            _server.AskOk(Commands.SetRating, "40", "4");

            // Details come back as rows of three strings: a key, a label and the displayed value.
            var details = _server.AskOk(Commands.GetTrackDetails, "4")["d"].ToObject<string[][]>();
            Assert.Contains(new[] { "title", "Title", "Blue in Green" }, details);
            Assert.Contains(new[] { "year", "Year", "1959" }, details);
            // The stored 40 is displayed as "2.0 stars".
            Assert.Contains(new[] { "rating", "Rating", "2.0 stars" }, details);
        }

        [Fact]
        public void LyricsOfATrack()
        {
            Assert.Equal("Here come old flat top", (string)_server.AskOk(Commands.GetLyrics, "1")["d"]);
            // A track without lyrics answers an empty string, not an error status.
            Assert.Equal("", (string)_server.AskOk(Commands.GetLyrics, "2")["d"]);
        }

        [Fact]
        public void AlbumArtComesFromThePictureBesideTheTrack()
        {
            var song = ((int)DataType.Song).ToString();
            // The part of the request ID before the dot is the track ID, and the answer's "guid"
            // repeats that prefix. With a picture beside the track's file, such as the fixture's
            // rock/cover.png, the suffix and "d" are something other than "null".
            var art = _server.AskOk(Commands.GetAlbumArtAsBytes, "1.-", song, "isList");
            Assert.StartsWith("1.", (string)art["guid"]);
            Assert.NotEqual("1.null", (string)art["guid"]);
            Assert.NotEqual("null", (string)art["d"]);

            // Without a picture, both the guid suffix and the data are the literal text "null"
            // rather than a JSON null.
            var none = _server.AskOk(Commands.GetAlbumArtAsBytes, "3.-", song);
            Assert.Equal("3.null", (string)none["guid"]);
            Assert.Equal("null", (string)none["d"]);
        }

        [Fact]
        public void EqualizerPresetsAreListedAndLoaded()
        {
            // Presets are listed by file name with the extension. The load message repeats the
            // name without ".sde".
            Assert.Equal(new[] { "Rock.sde" }, _server.AskOk(Commands.GetEqualizerPresets)["d"].ToObject<string[]>());
            Assert.Equal("Loaded preset Rock", (string)_server.AskOk(Commands.SetEqualizerPreset, "Rock.sde")["m"]);
            // A name that climbs out of the presets folder is answered with Error even though
            // library.db exists one level up. Ask is used here because AskOk would fail on any
            // status other than Ok.
            Assert.Equal((int)NetworkStatus.Error, (int)_server.Ask(Commands.SetEqualizerPreset, "../library.db")["s"]);
        }
    }
}
