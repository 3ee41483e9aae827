/*
 * Turns each network request into an action on the MediaMonkey controller and answers with a JSON
 * response. Translate builds an "Ok." response, registers the client, checks that MediaMonkey is
 * reachable and the client is permitted, then dispatches on the command. Exceptions become error
 * replies, and repeated COM failures escalate from a reconnect to a restart. The response,
 * optionally with a fresh status from CreateStatus, is then sent unless the request already
 * finished, or handed to CommandOverride subscribers. Helpers resize and JPEG-encode album art,
 * page library listings by position or by starting letter, and keep equalizer presets inside their
 * folder.
 */
using MediaMonkey_Remote_Library.Communication.Client;
using MediaMonkey_Remote_Library.Communication.Helpers;
using MediaMonkey_Remote_Library.Communication.Network;
using MediaMonkey_Remote_Library.Communication.Server;
using MediaMonkey_Remote_Library.Enums;
using MediaMonkey_Remote_Library.Helpers;
using MediaMonkey_Remote_Library.Library;
using MediaMonkey_Remote_Library.MediaMonkey;
using MediaMonkey_Remote_Library.Plugins;
using MediaMonkey_Remote_Library.Windows;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace MediaMonkey_Remote_Library.Communication.Translators
{
    public class RequestTranslator_v7
    {
        #region Private Fields

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created on demand by Translate when null; the same controller serves every command and
        /// the status object.
        /// </summary>
        private MediaMonkey_Remote_Library.MediaMonkey.Controller _controller;

        /// <summary>
        /// Counts COM failures in a row; reset to zero whenever the switch completes without an
        /// exception, and left unchanged by other exceptions.
        /// </summary>
        private int _consecutiveComErrors;

        /// <summary>
        /// Maps each filter character to its position, so titles can be compared with a starting
        /// letter in the letter-filtered library listing.
        /// </summary>
        private Dictionary<char, int> _charValues;

        #endregion Private Fields

        #region Public Events

        /// <summary>
        /// Raised through OnAccessViolationExceptionOccured when a command throws
        /// AccessViolationException.
        /// </summary>
        public event RequestTranslator.EmptyEventHandler AccessViolationExceptionOccured;

        /// <summary>
        /// When it has subscribers, Reply passes the finished response to them instead of sending
        /// it.
        /// </summary>
        public event Action<JsonNetworkResponse> CommandOverride;

        #endregion Public Events

        #region Public Constructors

        public RequestTranslator_v7(MediaMonkey_Remote_Library.MediaMonkey.Controller controller)
        {
            _controller = controller;

            _charValues = new Dictionary<char, int>();

            string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅ";

            // Positions follow the string order: '0' is 0, '9' is 9, 'A' is 10, 'Z' is 35, and the
            // last three letters are 36 to 38. Characters outside the string get no entry.
            foreach (char c in chars)
            {
                _charValues.Add(c, _charValues.Count);
            }
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// The attribute lets the AccessViolationException handler below catch that corrupted-state
        /// exception on .NET Framework; without it, that exception skips the catch block.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void Translate(NetworkRequest req)
        {
            logger.Debug("Request redirected to v7.");

            // Starts as a success reply carrying "Ok.", so commands that set nothing else still
            // answer with that.
            JsonNetworkResponse resp = JsonNetworkResponse.Create(req);
            resp.SetData("Ok.");

            MMRS.Instance.Translator.HandleServerCommand(resp);

            // Registers or updates the sending client. Its permissions drive the check below and
            // the permission count in the status.
            RemoteClient client = MMRS.Instance.Clients.IncomingRequest(req, resp);

            if (CommandHelper.NeedsMediaMonkey(req.Command))
            {
                // Without a reachable MediaMonkey the command does not run. A search is started
                // and the client is told MediaMonkey is missing, so a later request can succeed.
                if (_controller == null || !_controller.HasMMAccess())
                {
                    if (_controller == null)
                    {
                        _controller = new MediaMonkey_Remote_Library.MediaMonkey.Controller();
                    }
                    _controller.LookForMediaMonkey();
                    req.ReplyNoMediaMonkey();
                    return;
                }
            }
            // Version and server info are answered for any client, so a client can identify the
            // server before permissions apply. Other commands need CanExecute, and a client
            // without read rights also gets "read" set to 0.
            if (req.Command != Commands.GetVersion && req.Command != Commands.GetServerInfo && !CommandHelper.CanExecute(client, req))
            {
                resp.Status = NetworkStatus.InvalidElevation;
                if (!client.Permissions.Read)
                {
                    resp.SetJson("read", 0);
                }
                Reply(resp);
                return;
            }

            try
            {
                switch (req.Command)
                {
                    #region CONTROL

                    case Commands.Play:

                        // Play is only sent when stopped or paused, so it is never called during
                        // running playback.
                        if (!_controller.Player.IsPlaying || _controller.Player.IsPaused)
                        {
                            _controller.Player.Play();
                        }
                        break;

                    case Commands.Pause:

                        // Pause is only sent while actually playing, mirroring the Play guard.
                        if (_controller.Player.IsPlaying && !_controller.Player.IsPaused)
                        {
                            _controller.Player.Pause();
                        }
                        break;

                    case Commands.Toggle:

                        _controller.Player.TogglePlay();
                        break;

                    case Commands.ToggleShuffle:

                        _controller.Player.ToggleShuffle();
                        break;

                    case Commands.ToggleContinuous:

                        _controller.Player.ToggleContinuous();
                        break;

                    case Commands.ToggleAutoDJ:

                        _controller.Player.ToggleAutoDJ();
                        break;

                    case Commands.Stop:

                        _controller.Player.Stop();
                        break;

                    case Commands.NextSong:

                        _controller.Player.Next();
                        break;

                    case Commands.PreviousSong:

                        // An argument of "1" selects RealPrevious; anything else, or no argument,
                        // calls Previous.
                        if (req.ArgumentCount > 0 && req.Arguments[0] == "1")
                        {
                            _controller.Player.RealPrevious();
                        }
                        else
                        {
                            _controller.Player.Previous();
                        }
                        break;

                    case Commands.Playback:

                        // Two arguments give a mode and a value: "secs" sets the time, "m" moves
                        // back and "p" moves forward. Any other form falls through to the
                        // percentage seek below.
                        if (req.ArgumentCount == 2)
                        {
                            //Absolute positioning
                            if (req.Arguments[0] == "secs")
                            {
                                _controller.NowPlaying.CurrentPlaybackTime = req.GetArgumentAsInt(1);
                                break;
                            }

                            //Relative position
                            else if (req.Arguments[0] == "m")
                            {
                                int seconds = req.GetArgumentAsInt(1);
                                // Clamped so the position cannot go below zero. At 30 with 45
                                // requested, 30 is subtracted and playback goes to 0.
                                if (seconds > _controller.NowPlaying.CurrentPlaybackTime)
                                {
                                    seconds = _controller.NowPlaying.CurrentPlaybackTime;
                                }
                                _controller.NowPlaying.CurrentPlaybackTime -= seconds;
                                break;
                            }
                            //Relative position
                            else if (req.Arguments[0] == "p")
                            {
                                _controller.NowPlaying.CurrentPlaybackTime += req.GetArgumentAsInt(1);
                                break;
                            }
                        }

                        // Argument 0 is a percentage of the song length: length 200 and argument
                        // 50 give (200 / 100f) * 50 = 100.
                        _controller.NowPlaying.CurrentPlaybackTime = (int)((_controller.NowPlaying.GetCurrentlyPlaying().SongLength / 100f) * req.GetArgumentAsInt(0));

                        break;

                    case Commands.StopAfterCurrent:

                        // 1 turns stop-after-current on; any other number turns it off.
                        _controller.Player.StopAfterCurrent = req.GetArgumentAsInt(0) == 1;
                        break;

                    case Commands.SetBalance:

                        // The client sends balance shifted up by 100, so 150 becomes 50;
                        // CreateStatus adds the 100 back.
                        _controller.Player.Balance = req.GetArgumentAsInt(0) - 100;
                        break;

                    case Commands.SystemVolume:

                        // Caught here so the client gets this specific message and the failure
                        // does not go through the general handler's COM error counting.
                        try
                        {
                            _controller.Volume.SystemVolume = req.GetArgumentAsInt(0);
                        }
                        catch (Exception e)
                        {
                            logger.Error(e, "Failed to set system volume.");
                            resp.SetError("Sorry, there are some occasional problems with system volume. Working on it!");
                        }
                        break;

                    case Commands.MMVolume:

                        _controller.Volume.MediaMonkeyVolume = req.GetArgumentAsInt(0);
                        break;

                    #endregion CONTROL

                    #region GET

                    case Commands.GetMacAddress:

                        resp.SetData(IPHelper.GetMac(req.Source.GetIp()));
                        break;

                    case Commands.GetServerInfo:

                        resp.SetData
                        (
                            new
                            {
                                a = Environment.MachineName,
                                mac = IPHelper.GetMac(req.Source.GetIp()),
                                ip = req.Source.GetIp(),
                                v = MMRS.Version,
                                sv = MMRS.SimpleVersion,
                                cv = MMRS.CommunicationVersion,
                                uuid = MMRS.Instance.Settings.UniqueId,
                                sDesc = GetShortSecurityDescription(req, client)
                            }
                        );
                        break;

                    case Commands.SavePlaylist:

                        // A missing or empty name is rejected before the playlist is touched.
                        if (req.ArgumentCount < 1 || string.IsNullOrEmpty(req.Arguments[0]))
                        {
                            resp.SetError("Invalid playlist name.");
                            break;
                        }
                        _controller.NowPlaying.SaveCurrentlyPlaying(req.Arguments[0]);
                        break;

                    case Commands.MoveTo:

                        _controller.NowPlaying.MoveTo(req.GetArgumentAsInt(0), req.GetArgumentAsInt(1));
                        break;

                    case Commands.RemoveByIndex:

                        int songId;

                        // Argument 0 is a song ID and argument 1 an index. If removal by both
                        // fails, the song object is looked up by ID and removed through the other
                        // overload.
                        songId = int.Parse(req.Arguments[0]);

                        if (!_controller.NowPlaying.Remove(songId, req.GetArgumentAsInt(1)))
                        {
                            _controller.NowPlaying.Remove(_controller.Disc.GetSongDataObjectFromID(songId));
                        }
                        break;

                    case Commands.Duplicate:

                        _controller.NowPlaying.Duplicate(SDBLibrary.GetSongDataObjectFromSongID(_controller, req.Arguments[0]), req.GetArgumentAsInt(1));
                        break;

                    case Commands.ClearPlaylist:

                        _controller.NowPlaying.ClearList();
                        resp.SetMessage("Playlist cleared.");
                        break;

                    case Commands.UpdateClientInfo:

                        MMRS.Instance.Clients.SetData(req.Uuid, req.Json);
                        break;

                    case Commands.GetListsFromDB:

                        resp.SetData(_controller.Library.GetListsFromDB());
                        break;

                    case Commands.GetConnectionString:

                        resp.SetData(IPHelper.GenerateConnectionString());
                        break;

                    case Commands.SetRating:

                        // One argument rates the current song. Two take the song ID from argument
                        // 1 and the rating from argument 0. Any other count does nothing.
                        if (req.Arguments.Length == 1)
                        {
                            _controller.Library.SetRating(_controller.NowPlaying.GetCurrentlyPlaying().ID, req.GetArgumentAsInt(0));
                        }
                        else if (req.Arguments.Length == 2)
                        {
                            _controller.Library.SetRating(req.GetArgumentAsInt(1), req.GetArgumentAsInt(0));
                        }
                        break;

                    case Commands.GetStatus:

                        resp.SetStatus(CreateStatus(client));

                        break;

                    case Commands.GetMutlipleSongDetails:

                        // Two numbers are passed to the now-playing list. A single argument is a
                        // comma list of song IDs looked up in the library.
                        if (req.ArgumentCount == 2)
                        {
                            resp.SetData(_controller.NowPlaying.GetSongsList(req.GetArgumentAsInt(0), req.GetArgumentAsInt(1)));
                        }
                        else if (req.ArgumentCount == 1)
                        {
                            IEnumerable<string> ids = req.Arguments[0].Split(',');
                            resp.SetData(_controller.Library.GetSongList(SDBLibrary.GetSDBListFromSongIDs(_controller, ids.ToList())));
                        }
                        break;

                    case Commands.GetMutlipleSongDetailsByIndex:

                        // Argument 0 is a comma list of now-playing indexes, so "3,7" gives 3 and
                        // 7. A non-number makes int.Parse throw, which the catch turns into an
                        // error reply.
                        resp.SetData(_controller.NowPlaying.GetSongsList(req.Arguments[0].Split(',').Select(int.Parse).ToList()));
                        break;

                    case Commands.GetVersion:

                        resp.SetData(MMRS.CommunicationVersion.ToString());
                        break;

                    case Commands.GetAlbumArtAsBytes:

                        // With art sending disabled, the reply carries the string "null", the same
                        // as when no image exists.
                        if (!MMRS.Instance.Settings.SendArt)
                        {
                            resp.SetData("null");
                            break;
                        }

                        Bitmap bm;
                        // Argument 0 is an ID that may carry a dot suffix, cut off where it is
                        // used as a song ID; argument 1 is the DataType. For non-song types, the
                        // art of the first item in that node is used.
                        DataType dType = (DataType)req.GetArgumentAsInt(1);

                        //Simply get single song art
                        if (dType == DataType.Song)
                        {
                            bm = _controller.NowPlaying.GetAlbumArtFromArtID(req.Arguments[0]);
                        }
                        //Fetch first song contents
                        else
                        {
                            bm = _controller.NowPlaying.GetAlbumArtFromArtID(_controller.Library.GetContents(dType, req.Arguments[0].Split('.')[0], null).First().ArtID);
                        }

                        int desiredWidth = -1;
                        int desiredHeight = -1;

                        // Size hints are extra arguments. "isList" means 70 by 70, while
                        // "isCustom" reads width and height from arguments such as "cw120" and
                        // "ch90".
                        if (req.Arguments.Contains("isList"))
                        {
                            desiredWidth = 70;
                            desiredHeight = 70;
                        }
                        else if (req.Arguments.Contains("isCustom"))
                        {
                            desiredWidth = int.Parse(req.Arguments.First(p => p.StartsWith("cw")).Substring(2));
                            desiredHeight = int.Parse(req.Arguments.First(p => p.StartsWith("ch")).Substring(2));
                        }

                        // Resizing happens only when both sizes exceed 5, so the default -1 sends
                        // the image at its own size. The using disposes the original once the
                        // resized copy exists.
                        if (bm != null && desiredWidth > 5 && desiredHeight > 5)
                        {
                            using (var original = bm)
                                bm = ResizeWithin(original, desiredWidth, desiredHeight);
                        }

                        // ImageToByte2 returns null for a missing bitmap, which leads to the
                        // "null" data reply and zero art bytes counted.
                        byte[] imgBytes = ImageToByte2(bm);
                        bm?.Dispose();

                        resp.SetJson("guid", _controller.NowPlaying.GetArtIDOfSongID(req.Arguments[0].Split('.')[0]));

                        if (imgBytes != null)
                        {
                            resp.SetData(Convert.ToBase64String(imgBytes));
                        }
                        else
                        {
                            resp.SetData("null");
                        }
                        MMRS.Instance.Stats.ArtBytesSent += imgBytes != null ? imgBytes.Length : 0;
                        break;

                    #endregion GET

                    #region SYSTEM CONTROL

                    case Commands.ComputerHibernate:
                        Power.Hibernate();
                        break;

                    case Commands.ComputerSleep:
                        Power.Sleep();
                        break;

                    case Commands.ComputerBlackScreen:
                        Power.BlackScreen();
                        break;

                    case Commands.ComputerScreenSaver:
                        Power.ScreenSaver();
                        break;

                    case Commands.ComputerLock:
                        Power.Lock();
                        break;

                    case Commands.ComputerScreenOff:
                        Power.ScreenOff();
                        break;

                    case Commands.ComputerScreenOn:
                        Power.ScreenOn();
                        break;

                    case Commands.ComputerShutDown:
                        Power.Shutdown();
                        break;

                    case Commands.ComputerRestart:
                        Power.Restart();
                        break;

                    case Commands.StartMediaMonkey:
                        if (!_controller.MediaMonkey.Launch())
                        {
                            resp.SetError("Couldn't launch MediaMonkey.");
                        }
                        break;

                    case Commands.KillMediaMonkey:
                        if (!_controller.MediaMonkey.Kill())
                        {
                            resp.SetError("Couldn't close MediaMonkey.");
                        }
                        break;

                    case Commands.LaunchUpdate:
                        _controller.OnLaunchUpdateRequested();
                        break;

                    #endregion SYSTEM CONTROL

                    #region LIBRARY

                    case Commands.GetRootLibraryNodes:

                        LibraryNode[] rootNodes = _controller.Library.GetLibraryRoot().ToArray();
                        resp.SetJson("count", rootNodes.Length);
                        resp.SetData(rootNodes);
                        break;

                    case Commands.RemoveMultipleFromPlaylist:

                        resp.SetMessage(_controller.NowPlaying.RemoveMultiple(req.Arguments.Select(int.Parse)));

                        break;

                    case Commands.RandomizeNowPlaying:

                        resp.SetMessage(_controller.NowPlaying.Randomize());
                        break;

                    case Commands.GetTrackDetails:

                        resp.SetData(_controller.Library.GetTrackDetails(req.GetArgumentAsInt(0)));
                        break;

                    case Commands.GetLyrics:

                        resp.SetData(MiniLyrics.GetLyrics(req.Arguments[0]));
                        break;

                    case Commands.GetLibraryContents:
                        {
                            // The reply carries the node's total in "count" and at most count
                            // items. A "filter" letter pages from the first title at or after that
                            // letter; otherwise "start" gives the first position.
                            int count = req.Json.GetInt("count");
                            DataType dataType = (DataType)req.Json.GetInt("type");
                            string id = req.Json.GetString("id");
                            JObject additional = req.Json.GetJsonOrDefault("additional");

                            resp.SetJson("count", _controller.Library.GetContentCount(dataType, id, additional));

                            if (req.Json.Has("filter"))
                            {
                                resp.SetData(ReplyLibraryContents(_controller.Library.GetContents(dataType, id, additional), req.Json.GetChar("filter"), count));
                            }
                            else
                            {
                                resp.SetData(ReplyLibraryContents(_controller.Library.GetContents(dataType, id, additional), req.Json.GetInt("start"), count));
                            }
                        }
                        break;

                    case Commands.GetPlaylists:
                        {
                            resp.SetData(_controller.Library.GetLinearPlaylistList());
                        }
                        break;

                    case Commands.AddToPlaylist:
                        {
                            PlaySelectedNode[] nodes = req.Json.GetMany<PlaySelectedNode>("nodes").ToArray();
                            // "pId" adds to an existing playlist and "new" creates one with that
                            // name. With neither key, nothing is added and the reply stays "Ok.".
                            if (req.Json.Has("pId"))
                            {
                                resp.SetMessage(_controller.Library.AddToPlaylist(req.Json.GetInt("pId"), nodes));
                            }
                            else if (req.Json.Has("new"))
                            {
                                resp.SetMessage(_controller.Library.AddToNewPlaylist(req.Json.GetString("new"), nodes));
                            }
                        }
                        break;

                    case Commands.AddParentStartPlayingThis:
                        {
                            // The parent node is played with index -1. Then PlayNowByIndex is
                            // called with the start node's Index, so playback begins at that item.
                            LibraryNode parent = LibraryNode.FromJson(req.Json.Value<JObject>("parent"));
                            LibraryNode start = LibraryNode.FromJson(req.Json.Value<JObject>("start"));
                            
                            string result = _controller.Library.Play(((int)parent.DataType).ToString(), parent.ID, -1, Commands.PlayLibraryNode, req.Json.Has("shuffle"));
                            _controller.NowPlaying.PlayNowByIndex(start.Index);
                            resp.SetMessage(result);
                        }break;

                    case Commands.PlayLibraryNode:
                    case Commands.PlayLibraryNodeNext:
                    case Commands.PlayLibraryNodeLast:

                        logger.Debug("Inside play block.");

                        // Argument 0 is the data type as a number string and argument 1 the node
                        // ID, as the parent case above builds them. Argument 2 is an optional
                        // index, -1 when absent, and the command selects the play variant.
                        resp.SetMessage(_controller.Library.Play(req.Arguments[0], req.Arguments[1], req.ArgumentCount > 2 ? req.GetArgumentAsInt(2) : -1, req.Command, req.Json.Has("shuffle")));

                        break;

                    case Commands.PlayLibraryNodes:
                    case Commands.PlayLibraryNodesNext:
                    case Commands.PlayLibraryNodesLast:

                        logger.Debug("Inside play multiple block.");

                        LibraryNode parentNode = LibraryNode.FromJson(req.Json.Value<JObject>("parent"));
                        PlaySelectedNode[] nodes2 = req.Json.GetMany<PlaySelectedNode>("selection").ToArray();

                        resp.SetMessage(_controller.Library.PlayMultiple(req.Command, nodes2, parentNode, req.Json.Has("shuffle")));
                        break;

                    case Commands.AnswerServerCommand:

                        // Passes the answer on together with the ID of the server command it
                        // responds to.
                        string serverCommandId = req.Json.Value<string>("scid");

                        MMRS.Instance.ServerCommandAnswered(serverCommandId, req);

                        break;

                    case Commands.SetSleepTimer:

                        // A true "cancel" stops the timer. Otherwise hour, minute and command are
                        // read from the JSON.
                        if (req.Json.GetBool("cancel") == true)
                        {
                            MMRS.Instance.Controller.SleepTimer.Cancel();
                        }
                        else
                        {
                            // The time is today at the given hour and minute, moved to tomorrow
                            // when already past. 01:30 asked at 23:00 becomes 01:30 the next day.
                            DateTime sleepDate = DateTime.Now.Date.AddHours(req.Json.GetInt("hour")).AddMinutes(req.Json.GetInt("minute"));
                            if (sleepDate < DateTime.Now)
                            {
                                sleepDate = sleepDate.AddDays(1);
                            }
                            MMRS.Instance.Controller.SleepTimer.SetTimer(sleepDate, (Commands)req.Json.GetInt("command"));
                        }

                        break;

                    case Commands.GetEqualizerPresets:

                        string path = _controller.SDBA.EqualizerPath;
                        // File names are returned with the folder path removed. If that path lacks
                        // a trailing separator, the names keep a leading one, which
                        // ResolveEqualizerPresetPath trims.
                        resp.SetData(System.IO.Directory.GetFiles(path, "*.sde").Select(p => p.Replace(path, "")));
                        break;

                    case Commands.SetEqualizerPreset:

                        // A name that resolves outside the preset folder gives null and an error
                        // reply instead of loading a file.
                        string presetPath = ResolveEqualizerPresetPath(_controller.SDBA.EqualizerPath, req.Arguments[0]);
                        if (presetPath == null)
                        {
                            resp.SetError("Invalid preset name.");
                            break;
                        }
                        _controller.SDBA.Player.LoadEqualizerPreset(presetPath);
                        resp.SetMessage("Loaded preset " + System.IO.Path.GetFileNameWithoutExtension(req.Arguments[0]));
                        break;

                    case Commands.GetPermissions:

                        resp.SetData(client.Permissions.GetJson());

                        break;

                    #endregion LIBRARY

                    default:

                        // Unknown commands keep the "Ok." data but carry the InvalidCommand
                        // status.
                        resp.Status = NetworkStatus.InvalidCommand;
                        break;
                }

                // Reached only when the switch completes, so any successful request ends a run of
                // COM errors.
                _consecutiveComErrors = 0;
            }
            catch (AccessViolationException e)
            {
                // Notifies subscribers, then reports the message to the client; the COM error
                // counter is left unchanged.
                OnAccessViolationExceptionOccured();
                resp.SetError(e.Message);
                logger.Error(e, "Error during request responding.");
            }
            catch (Exception e)
            {
                resp.SetError(e.Message);
                logger.Error("Error during request responding.");
                // Only failures matching these COM message and stack patterns count. The first in
                // a row triggers a reconnect, the second does nothing more, and the third or later
                // calls MMRS.Instance.Restart.
                if (
                    (e.Message.Contains("SongsDB.ISDBApplication") && e.StackTrace.Contains("GetCOMIPFromRCW"))
                    || (e.Message.Contains("RPC") && e.Message.Contains("0x800706BA"))
                   )
                {
                    _consecutiveComErrors++;
                    if (_consecutiveComErrors == 1)
                    {
                        logger.Warn("Attempting to fix COM error ...");
                        try
                        {
                            _controller.Reconnect();
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "Failed to fix COM error.");
                        }
                    }
                    else if (_consecutiveComErrors > 2)
                    {
                        MMRS.Instance.Restart("COM bug > 2");
                    }
                }
            }

            try
            {
                // Skipped when a command already replied on its own and marked the request
                // finished. RequestNewStatus adds a fresh status to whatever the command produced.
                if (!req.Finished)
                {
                    if (req.RequestNewStatus)
                    {
                        resp.SetStatus(CreateStatus(client));
                    }
                    Reply(resp);
                }
            }
            catch (Exception ex)
            {
                // Send failures are only logged, so they do not propagate to the caller.
                logger.Error(ex, "Critical exception in translator!");
            }
        }

        /// <summary>
        /// Scales the bitmap to fit inside width by height and keeps its aspect ratio by dividing
        /// by the larger shrink factor. For 400x200 into 100x100 the factors are 4 and 2, so the
        /// result is 100x50. A smaller source is scaled up the same way, for example 50x50 into
        /// 100x100 gives 100x100. The caller owns both the input and the returned bitmap.
        /// </summary>
        public static Bitmap ResizeWithin(Bitmap bitmap, int width, int height)
        {
            int originalWidth = bitmap.Width;
            int originalHeight = bitmap.Height;
            float widthScale = (float)originalWidth / (float)width;
            float heightScale = (float)originalHeight / (float)height;
            float scale = Math.Max(widthScale, heightScale);

            int newWidth = (int)(originalWidth / scale);
            int newHeight = (int)(originalHeight / scale);
            Bitmap scaledImage = new Bitmap(newWidth, newHeight);
            Graphics gr = Graphics.FromImage(scaledImage);
            gr.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            // Draws the image in the specified size with quality mode set to HighQuality
            gr.DrawImage(bitmap, new Rectangle(0, 0, newWidth, newHeight));
            gr.Dispose();
            return scaledImage;
        }


        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the compact status sent for GetStatus or when a request asks for a new status.
        /// Volumes, playlist index and count, playback time, playlist GUID and permission count are
        /// always present, and balance is shifted back up by 100. Flags are added as 1 only when
        /// true, so a missing key means off.
        /// </summary>
        private object CreateStatus(RemoteClient client)
        {
            MediaMonkey_Remote_Library.MediaMonkey.Controller controller = _controller;

            JObject obj = JObject.FromObject(new
            {
                v = controller.Volume.MediaMonkeyVolume,
                sv = controller.Volume.SystemVolume,
                ci = controller.NowPlaying.GetCurrentlyPlayingIndex(),
                cs = controller.NowPlaying.CurrentPlaybackTime,
                pc = controller.NowPlaying.GetPlaylistCount(),
                g = controller.NowPlaying.BufferedPlaylistGUID,
                b = controller.Player.Balance + 100,
                pCount = client.Permissions.PermittedCount(),
            });

            if (MMRS.Instance.UpdateAvailable)
            {
                obj["u"] = 1;
            }
            if (controller.Player.IsAutoDJ)
            {
                obj["dj"] = 1;
            }
            // "cid" is present only while GetCurrentlyPlaying returns a song.
            if (controller.NowPlaying.GetCurrentlyPlaying() != null)
            {
                obj["cid"] = controller.NowPlaying.GetCurrentlyPlaying().ID;
            }
            if (controller.Player.ContinuousPlayback)
            {
                obj["cp"] = 1;
            }
            if (controller.Player.Shuffle)
            {
                obj["s"] = 1;
            }
            if (controller.Player.StopAfterCurrent)
            {
                obj["sac"] = 1;
            }
            if (controller.Player.IsPlaying && !controller.Player.IsPaused)
            {
                obj["p"] = 1;
            }
            // The sleep timer appears only while active, with its time as HH:mm and the command it
            // will run.
            if (controller.SleepTimer.IsActive)
            {
                obj["st"] = JObject.FromObject(new
                {
                    d = controller.SleepTimer.ActionTime.ToString("HH:mm"),
                    c = controller.SleepTimer.Command
                });
            }

            return obj;
        }

        /// <summary>
        /// Returns the full path of a preset name inside the preset folder, or null when the name
        /// resolves elsewhere. Leading slashes are trimmed so the name cannot become rooted. An
        /// empty base means the current directory.
        /// </summary>
        private static string ResolveEqualizerPresetPath(string basePath, string name)
        {
            string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            // The trailing separator makes the prefix test match whole folder names, so a sibling
            // folder whose name starts with the base name does not pass. With base C:\EQ,
            // "/Rock.sde" gives C:\EQ\Rock.sde, while "..\x.sde" gives C:\x.sde and is rejected.
            string root = baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseFull, name.TrimStart('\\', '/')));
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return full;
        }

        /// <summary>
        /// Produces text such as "3 / 10 permissions" for the server info reply; without a client
        /// it returns a fixed placeholder.
        /// </summary>
        private string GetShortSecurityDescription(NetworkRequest req, RemoteClient client)
        {
            if (client == null)
            {
                return "Unknown permissions";
            }
            return client.Permissions.PermittedCount().ToString() + " / " + client.Permissions.Count() + " permissions";
        }

        /// <summary>
        /// Reads the character right after the "filter" prefix of the first matching argument, so
        /// "filterC" gives 'C'. With no such argument it returns the zero character.
        /// </summary>
        private static char FilterFromRequest(NetworkRequest req)
        {
            string res = req.Arguments.FirstOrDefault(p => p.StartsWith("filter"));
            if (res != null) res = res.Substring(6, 1);
            if (res != null)
            {
                return res.ToCharArray()[0];
            }
            return (char)0;
        }

        private void Reply(JsonNetworkResponse resp)
        {
            if (CommandOverride != null)
            {
                CommandOverride(resp);
            }
            else
            {
                resp.Reply();
            }
        }

        /// <summary>
        /// Encodes the bitmap as JPEG at quality 80 when CompressArt is set, else 100; a null
        /// bitmap gives null. The stream is closed before ToArray, which MemoryStream still allows.
        /// </summary>
        public static byte[] ImageToByte2(Bitmap img)
        {
            if (img == null)
            {
                return null;
            }
            byte[] byteArray;

            using (var stream = new System.IO.MemoryStream())
            {
                var jpegEncoder = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);

                var encoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                encoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, MMRS.Instance.Settings.CompressArt ? 80L : 100L);

                img.Save(stream, jpegEncoder, encoderParameters);
                stream.Close();

                byteArray = stream.ToArray();
            }
            return byteArray;
        }

        /// <summary>
        /// Finds the installed codec whose FormatID matches the format's GUID, or null if none
        /// does.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoder(System.Drawing.Imaging.ImageFormat format)
        {
            return System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == format.Guid);
        }

        public void OnAccessViolationExceptionOccured()
        {
            if (AccessViolationExceptionOccured != null)
            {
                AccessViolationExceptionOccured();
            }
        }

        /// <summary>
        /// Returns up to count items starting at position start and stamps each with its position
        /// in the full list. Start 20 and count 10 give items 20 to 29 with Index 20 to 29. A short
        /// list gives fewer items.
        /// </summary>
        private LibraryNode[] ReplyLibraryContents(IEnumerable<LibraryNode> list, int start, int count)
        {
            LibraryNode[] items = list.Skip(start).Take(count).ToArray();

            for (int i = 0; i < items.Length; i++)
            {
                items[i].Index = start + i;
            }
            return items;
        }

        /// <summary>
        /// Lazily yields up to count nodes whose title starts at or after the filter letter in
        /// table order, skipping empty titles and earlier ones. Index is the node's position in the
        /// whole list, since every earlier node was either skipped or returned. With filter 'C'
        /// (12), titles starting with A (10) or B (11) are skipped. Titles starting outside the
        /// table value -1 and are skipped. A filter outside the table also values -1, so then only
        /// empty titles are skipped.
        /// </summary>
        private IEnumerable<LibraryNode> ReplyLibraryContents(IEnumerable<LibraryNode> list, char start, int count)
        {
            int skipped = 0;
            int returned = 0;
            decimal startValue = CharValueOf(start);
            foreach (LibraryNode node in list)
            {
                if (
                    (string.IsNullOrEmpty(node.Title)
                    || CharValueOf(node.Title.ToUpper()[0]) < startValue))
                {
                    skipped++;
                }
                else
                {
                    node.Index = skipped + returned;
                    yield return node;
                    returned++;
                    if (returned >= count)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the table position of c, or -1 when c is absent, such as lowercase letters or
        /// punctuation; these then sort before every listed character.
        /// </summary>
        private decimal CharValueOf(char c)
        {
            if (!_charValues.ContainsKey(c))
            {
                return -1;
            }
            return _charValues[c];
        }

        #endregion Private Methods
    }
}
