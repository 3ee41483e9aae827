namespace MediaMonkey_Remote_Library.Settings
{
    /// <summary>
    /// What the server program does when it finds the player not running.
    /// </summary>
    public enum MediaMonkeyNotRunningAction
    {
        DoNothing,
        ShowOptions,
        LaunchMediaMonkey
    }
}
