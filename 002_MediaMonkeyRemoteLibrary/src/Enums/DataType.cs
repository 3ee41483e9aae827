namespace MediaMonkey_Remote_Library.Enums
{
    /// <summary>
    /// The kind of a library node; the numbers travel to the clients ("dt", "t", "type").
    /// </summary>
    public enum DataType
    {
        Song = 0,
        Album = 1,
        Artist = 2,
        AlbumArtist = 3,
        Genre = 4,
        Year = 5,
        Rating = 6,
        Playlist = 7,
        Folder = 8,
        ComputerFolder = 9,
        ComputerFile = 10,
        Search = 11,
        AllTracks = 12,
        Classification = 13,
        Tempo = 14,
        Mood = 15,
        Occasion = 16,
        Quality = 17,
        ArtistAlbum = 18,
        GenreArtist = 19,
        GenreArtistAlbum = 20,
        NowPlaying = 21,
        Collection = 22
    }
}
