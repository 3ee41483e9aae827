/*
 * Search scopes a client can pick, sent as these numbers.
 */
namespace MediaMonkey_Remote_Library.Enums
{
    public enum SearchType
    {
        Everything = 0,
        Tracks = 1,
        Albums = 2,
        Artists = 3,
        Genres = 4,
        Folders = 5
    }
}
