/*
 * The player's state: not running, running unconnected, or running and connected.
 */
namespace MediaMonkey_Remote_Library.MediaMonkey
{
    public enum MediaMonkeyStatus
    {
        NotRunning,
        RunningButNotConnected,
        RunningAndConnected
    }
}
