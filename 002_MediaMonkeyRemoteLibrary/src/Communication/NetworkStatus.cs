namespace MediaMonkey_Remote_Library.Communication
{
    /// <summary>
    /// The status of an answer ("s").
    /// </summary>
    public enum NetworkStatus
    {
        Ok = 0,
        Error = 1,
        Invalid = 2,
        InvalidCommand = 3,
        InvalidElevation = 4,
        ClientOutOfDate = 5,
        NoMediaMonkey = 6
    }
}
