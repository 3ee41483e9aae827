namespace MediaMonkey_Remote_Library.Communication.Network
{
    /// <summary>
    /// Where a request came from and where its answer goes.
    /// </summary>
    public interface ISource
    {
        void Send(byte[] bytes);
        string GetIp();
    }
}
