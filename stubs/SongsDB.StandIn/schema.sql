-- Stands in for the player's COM server (its database): the tables and columns that the
-- library's SQL names, plus the Songs columns that the song object reads.
-- Songs.Year and Songs.OriginalYear hold YYYYMMDD numbers (-1 when unknown), SongLength is in
-- milliseconds, Rating is -1 (unrated) or 0..100, SongPath is the full path of the file.

CREATE TABLE Songs (
    ID INTEGER PRIMARY KEY,
    SongTitle TEXT,
    Artist TEXT,
    AlbumArtist TEXT,
    Album TEXT,
    IDAlbum INTEGER DEFAULT -1,
    IDFolder INTEGER DEFAULT 0,
    SongPath TEXT,
    Genre TEXT,
    Year INTEGER DEFAULT -1,
    DiscNumber INTEGER DEFAULT 0,
    TrackNumber TEXT,
    SongLength INTEGER DEFAULT 0,
    Rating INTEGER DEFAULT -1,
    PlayCounter INTEGER DEFAULT 0,
    LastPlayed TEXT,
    Comment TEXT,
    Mood TEXT,
    Tempo TEXT,
    Occasion TEXT,
    Quality TEXT,
    Custom1 TEXT,
    Custom2 TEXT,
    Custom3 TEXT,
    Custom4 TEXT,
    Custom5 TEXT,
    Publisher TEXT,
    Lyricist TEXT,
    Lyrics TEXT,
    Conductor TEXT,
    Remixer TEXT,
    Description TEXT,
    OriginalTitle TEXT,
    OriginalYear INTEGER DEFAULT -1,
    OriginalArtist TEXT,
    OriginalLyricist TEXT,
    Band TEXT,
    Author TEXT,
    MusicComposer TEXT,
    Bitrate INTEGER DEFAULT 0,
    SampleRate INTEGER DEFAULT 0,
    Copyright TEXT
);

CREATE TABLE Albums (
    ID INTEGER PRIMARY KEY,
    Album TEXT,
    Artist TEXT,
    Year INTEGER,
    Tracks INTEGER DEFAULT 0
);

CREATE TABLE Artists (
    ID INTEGER PRIMARY KEY,
    Artist TEXT,
    Albums INTEGER DEFAULT 0,
    Tracks INTEGER DEFAULT 0
);

CREATE TABLE ArtistsAlbums (
    IDArtist INTEGER,
    IDAlbum INTEGER
);

CREATE TABLE Genres (
    IDGenre INTEGER PRIMARY KEY,
    GenreName TEXT,
    UsageCount INTEGER DEFAULT 0
);

CREATE TABLE GenresSongs (
    IDGenre INTEGER,
    IDSong INTEGER
);

CREATE TABLE Folders (
    ID INTEGER PRIMARY KEY,
    Folder TEXT,
    IDParentFolder INTEGER DEFAULT 0,
    TrackCount INTEGER DEFAULT 0
);

CREATE TABLE Playlists (
    IDPlaylist INTEGER PRIMARY KEY,
    PlaylistName TEXT,
    ParentPlaylist INTEGER DEFAULT 0,
    IsAutoPlaylist INTEGER DEFAULT 0
);

CREATE TABLE PlaylistSongs (
    IDPlaylist INTEGER,
    IDSong INTEGER,
    SongOrder INTEGER
);

CREATE TABLE Lists (
    IDListType INTEGER,
    TextData TEXT,
    SortOrder INTEGER DEFAULT 0
);
