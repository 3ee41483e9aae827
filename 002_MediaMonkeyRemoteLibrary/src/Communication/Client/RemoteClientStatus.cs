/*
 * Online while the client's last request is under a minute old.
 */
namespace MediaMonkey_Remote_Library.Communication.Client
{
    public enum RemoteClientStatus
    {
        Offline,
        Online
    }
}
