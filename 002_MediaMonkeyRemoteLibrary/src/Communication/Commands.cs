/*
 * Each command a client can put in a request's "c" key, grouped in numbered ranges: playback,
 * now-playing list, queries, client info, library, player program and computer. CommandHelper
 * relies on these ranges. Numbers below GetStatus need Control. PlayLibraryNode to
 * AddParentStartPlayingThis need Control. ComputerHibernate to ComputerRestart need Computer.
 */
namespace MediaMonkey_Remote_Library.Communication
{
    /// <summary>
    /// The commands a client sends in "c"; the numbers are the wire values.
    /// </summary>
    public enum Commands
    {
        Play = 1,
        Pause = 2,
        Toggle = 3,
        Stop = 4,
        NextSong = 5,
        PreviousSong = 6,
        Playback = 7,
        ToggleShuffle = 8,
        ToggleContinuous = 9,
        ToggleAutoDJ = 10,
        StopAfterCurrent = 11,
        SetBalance = 12,
        MMVolume = 13,
        SystemVolume = 14,
        SetEqualizerPreset = 15,

        /// <summary>
        /// Now-playing list edits, still below 30, so they count as Control; SavePlaylist is listed
        /// apart as Library.
        /// </summary>
        MoveTo = 20,
        RemoveByIndex = 21,
        Duplicate = 22,
        ClearPlaylist = 23,
        SavePlaylist = 24,
        RandomizeNowPlaying = 25,
        RemoveMultipleFromPlaylist = 26,

        /// <summary>
        /// From here up, commands need only Read unless CommandHelper.CanExecute names them or
        /// their range.
        /// </summary>
        GetStatus = 30,
        GetVersion = 31,
        GetServerInfo = 32,
        GetMacAddress = 33,
        GetConnectionString = 34,
        GetTrackDetails = 35,
        GetLyrics = 36,
        GetMutlipleSongDetails = 37,
        GetMutlipleSongDetailsByIndex = 38,
        GetAlbumArtAsBytes = 39,
        GetListsFromDB = 40,
        GetEqualizerPresets = 41,
        GetPermissions = 42,

        /// <summary>
        /// Old commands, replaced by GetAlbumArtAsBytes: a request carrying one is invalid.
        /// </summary>
        LoadAlbumCover = 43,
        LoadFolderCover = 44,

        /// <summary>
        /// Both work without the player running.
        /// </summary>
        UpdateClientInfo = 50,
        AnswerServerCommand = 51,

        /// <summary>
        /// GetRootLibraryNodes to GetPlaylists need Read. AddToPlaylist and SetRating need Library.
        /// 65 to 71 need Control.
        /// </summary>
        GetRootLibraryNodes = 60,
        GetLibraryContents = 61,
        GetPlaylists = 62,
        AddToPlaylist = 63,
        SetRating = 64,
        PlayLibraryNode = 65,
        PlayLibraryNodeNext = 66,
        PlayLibraryNodeLast = 67,
        PlayLibraryNodes = 68,
        PlayLibraryNodesNext = 69,
        PlayLibraryNodesLast = 70,
        AddParentStartPlayingThis = 71,

        StartMediaMonkey = 80,
        KillMediaMonkey = 81,
        LaunchUpdate = 82,
        SetSleepTimer = 83,

        /// <summary>
        /// Inserting or renumbering here changes what counts as computer control, since the test is
        /// the inclusive range from ComputerHibernate to ComputerRestart.
        /// </summary>
        ComputerHibernate = 90,
        ComputerSleep = 91,
        ComputerBlackScreen = 92,
        ComputerScreenSaver = 93,
        ComputerLock = 94,
        ComputerScreenOff = 95,
        ComputerScreenOn = 96,
        ComputerShutDown = 97,
        ComputerRestart = 98
    }
}
