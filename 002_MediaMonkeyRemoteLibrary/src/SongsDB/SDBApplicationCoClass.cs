using System.Runtime.InteropServices;

namespace SongsDB
{
    /// <summary>
    /// The coclass interface that the player's application object is cast to: its default
    /// interface plus its events. It shares the default interface's GUID, so the cast from the COM
    /// object succeeds.
    /// </summary>
    [ComImport]
    [Guid("1FAF02F8-A7D3-41F1-9210-A3B12046F136")]
    public interface SDBApplication : ISDBApplication, ISDBApplicationEvents_Event
    {
    }

    /// <summary>
    /// The player's events that this program listens to.
    /// </summary>
    [ComVisible(false)]
    public interface ISDBApplicationEvents_Event
    {
        event ISDBApplicationEvents_OnNowPlayingModifiedEventHandler OnNowPlayingModified;
    }
}
