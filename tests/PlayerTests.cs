/*
 * Drives playback through the server's player commands and reads the results back from GetStatus.
 * It covers playing library nodes, stepping and seeking, volume, balance and shuffle, editing the
 * now-playing list, playing selections, shuffling around the current track and the sleep timer.
 * Status keys used are "p" (1 while playing, absent after Pause), "cid" for the current track ID,
 * "cs" for the position, "pc" for the list length, "g" for the list guid, and "s", "b", "v", "sv"
 * and "st". Most tests begin by playing something, which clears and refills the now-playing list,
 * so they don't depend on what an earlier test left there.
 */
using System;
using System.Linq;
using System.Threading;
using MediaMonkey_Remote_Library.Communication;
using MediaMonkey_Remote_Library.Enums;
using Newtonsoft.Json.Linq;
using Xunit;
using static MediaMonkey_Remote_Library.Tests.ServerFixture;

namespace MediaMonkey_Remote_Library.Tests
{
    [Collection("server")]
    public class PlayerTests
    {
        private readonly ServerFixture _server;

        public PlayerTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Plays an album through PlayLibraryNode, sending the numeric Album type and the ID as
        /// strings.
        /// </summary>
        private void PlayAlbum(int albumId)
        {
            _server.AskOk(Commands.PlayLibraryNode, ((int)DataType.Album).ToString(), albumId.ToString());
        }

        [Fact]
        public void PlaybackFollowsTheControls()
        {
            // Album 2 starts playing at track 3, followed by track 4.
            PlayAlbum(2);
            var status = _server.Status();
            Assert.Equal(1, (int)status["p"]);
            Assert.Equal(3, (int)status["cid"]);

            _server.AskOk(Commands.NextSong);
            Assert.Equal(4, (int)_server.Status()["cid"]);
            _server.AskOk(Commands.PreviousSong);
            Assert.Equal(3, (int)_server.Status()["cid"]);

            _server.AskOk(Commands.Pause);
            // After Pause the "p" key is absent from status rather than 0.
            Assert.Null(_server.Status()["p"]);
            _server.AskOk(Commands.Play);
            Assert.Equal(1, (int)_server.Status()["p"]);

            // A lone argument is a different form from the "secs" form below: for this track, 50
            // lands at 281000, while "secs" with 1000 lands at exactly 1000.
            _server.AskOk(Commands.Playback, "50");
            Assert.Equal(281000, (int)_server.Status()["cs"]);
            _server.AskOk(Commands.Playback, "secs", "1000");
            Assert.Equal(1000, (int)_server.Status()["cs"]);

            // Shuffle and balance are changed together and checked in one status. They are then
            // switched back to shuffle off and balance 100, so later tests see the previous
            // values.
            _server.AskOk(Commands.ToggleShuffle);
            _server.AskOk(Commands.SetBalance, "150");
            status = _server.Status();
            Assert.Equal(1, (int)status["s"]);
            Assert.Equal(150, (int)status["b"]);
            _server.AskOk(Commands.ToggleShuffle);
            _server.AskOk(Commands.SetBalance, "100");
        }

        [Fact]
        public void VolumesAnswer()
        {
            // MMVolume sets the player's own volume, which is read back as "v", separately from
            // the system volume "sv".
            _server.AskOk(Commands.MMVolume, "40");
            var status = _server.Status();
            Assert.Equal(40, (int)status["v"]);
            // No audio output can be opened here: the system volume reads -1 and can't be set.
            Assert.Equal(-1, (int)status["sv"]);
            Assert.Equal((int)NetworkStatus.Error, (int)_server.Ask(Commands.SystemVolume, "30")["s"]);
        }

        [Fact]
        public void NowPlayingListChangesAndItsGuidFollows()
        {
            PlayAlbum(1);
            var guid = (string)_server.Status()["g"];
            // Album 1 queues two tracks. Appending song 5 at the end makes three and gives the
            // list a new guid, so "g" changes whenever the list does.
            _server.AskOk(Commands.PlayLibraryNodeLast, ((int)DataType.Song).ToString(), "5");
            var status = _server.Status();
            Assert.Equal(3, (int)status["pc"]);
            Assert.NotEqual(guid, (string)status["g"]);

            // MoveTo takes the source index, then the target. Come Together, Something, Jóga
            // becomes Jóga, Come Together, Something, read back for indexes 0 through 2.
            _server.AskOk(Commands.MoveTo, "2", "0");
            Assert.Equal(new[] { "Jóga", "Come Together", "Something" }, Titles(_server.AskOk(Commands.GetMutlipleSongDetails, "0", "2")));

            _server.AskOk(Commands.RemoveByIndex, "1", "1");
            // The single entry at index 1 is removed. GetMutlipleSongDetailsByIndex takes a comma
            // list, and index 7, past the end, is skipped without failing the request.
            Assert.Equal(new[] { "Jóga", "Something" }, Titles(_server.AskOk(Commands.GetMutlipleSongDetailsByIndex, "0,1,7")));

            // Saving the queue creates a playlist holding the two remaining tracks.
            _server.AskOk(Commands.SavePlaylist, "Saved queue");
            var saved = _server.AskOk(Commands.GetPlaylists)["d"].Single(p => (string)p["t"] == "Saved queue");
            Assert.Equal(2, (int)_server.Contents(DataType.Playlist, (string)saved["id"])["count"]);

            _server.AskOk(Commands.ClearPlaylist);
            Assert.Equal(0, (int)_server.Status()["pc"]);
        }

        [Fact]
        public void SelectedNodesArePlayed()
        {
            // The parent is genre 2, and the selection mixes song 4 with album 3. Together they
            // add two tracks, and playback starts at song 4, the first one selected.
            var played = _server.PlayNodes(DataType.Genre, "2", (DataType.Song, "4"), (DataType.Album, "3"));

            Assert.Equal("Cleared playlist, added 2 tracks.", played);
            Assert.Equal(4, (int)_server.Status()["cid"]);

            // An unknown track outside the library and a folder without songs add nothing.
            played = _server.PlayNodes(DataType.Folder, "1", (DataType.Song, "-99"), (DataType.Folder, "4"), (DataType.Song, "4"));
            Assert.Equal("Cleared playlist, added 1 tracks.", played);
        }

        [Fact]
        public void AnAlbumArtistPlaysTheTracksOfTheirAlbums()
        {
            var albumArtist = ((int)DataType.AlbumArtist).ToString();
            // The same album artist adds two tracks whether played directly through
            // PlayLibraryNode or selected under the top level "-1" through PlayLibraryNodes.
            Assert.Equal("Cleared playlist, added 2 tracks.", (string)_server.AskOk(Commands.PlayLibraryNode, albumArtist, "2")["m"]);
            Assert.Equal("Cleared playlist, added 2 tracks.", _server.PlayNodes(DataType.AlbumArtist, "-1", (DataType.AlbumArtist, "2")));
        }

        [Fact]
        public void ShufflingKeepsTheCurrentTrackPlaying()
        {
            // Every track is queued, three skips move off the first entry and the position is set,
            // so a shuffle that reset the track or the position would show.
            _server.AskOk(Commands.PlayLibraryNode, ((int)DataType.AllTracks).ToString(), "-1");
            _server.AskOk(Commands.NextSong);
            _server.AskOk(Commands.NextSong);
            _server.AskOk(Commands.NextSong);
            _server.AskOk(Commands.Playback, "secs", "1000");
            var current = (int)_server.Status()["cid"];

            // After each of three shuffles, both the current track ID and its position must be
            // unchanged.
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal("Shuffled the playlist.", (string)_server.AskOk(Commands.RandomizeNowPlaying)["m"]);
                var status = _server.Status();
                Assert.Equal(current, (int)status["cid"]);
                Assert.Equal(1000, (int)status["cs"]);
            }
        }

        [Fact]
        public void SleepTimerRunsItsCommand()
        {
            // A time one hour ahead keeps the timer from firing during this part. Only the hour
            // and minute are sent.
            var hour = DateTime.Now.AddHours(1);
            _server.AskOk(new JObject { ["c"] = (int)Commands.SetSleepTimer, ["hour"] = hour.Hour, ["minute"] = hour.Minute, ["command"] = (int)Commands.Stop });
            // The active timer shows in status under "st", with its command number in "c".
            Assert.Equal((int)Commands.Stop, (int)_server.Status()["st"]["c"]);
            _server.AskOk(new JObject { ["c"] = (int)Commands.SetSleepTimer, ["cancel"] = true });
            // After cancelling, "st" disappears from status.
            Assert.Null(_server.Status()["st"]);

            PlayAlbum(2);
            // The second part uses the controller's timer object directly, with a 100 ms deadline,
            // and waits for TimerExecuted. The 10-second limit turns a timer that never fires into
            // a failure instead of a hang.
            var timer = MMRS.Instance.Controller.SleepTimer;
            var executed = new ManualResetEventSlim();
            Action<MediaMonkey.SleepTimer> onExecuted = t => executed.Set();
            timer.TimerExecuted += onExecuted;
            timer.SetTimer(DateTime.Now.AddMilliseconds(100), Commands.Pause);
            Assert.True(executed.Wait(10000));
            // Unsubscribing keeps this test's handler off the shared timer.
            timer.TimerExecuted -= onExecuted;

            // Once it has run, the timer is inactive and its Pause has taken effect.
            Assert.False(timer.IsActive);
            Assert.Null(_server.Status()["p"]);
        }

    }
}
