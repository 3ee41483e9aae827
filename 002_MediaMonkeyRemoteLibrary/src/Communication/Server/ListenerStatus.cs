namespace MediaMonkey_Remote_Library.Communication.Server
{
    public enum ListenerStatus
    {
        NotStarted,
        Ok,
        /// <summary>
        /// The port is taken by another program.
        /// </summary>
        TooManyUsed,
        AccessDenied
    }
}
