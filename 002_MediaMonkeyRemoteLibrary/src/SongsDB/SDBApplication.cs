/*
 * Declares the COM application interface through which managed code reaches the player, database,
 * ini file, tools, playlists and new song objects. Every member carries a DispId, so calls reach
 * the COM object by dispatch number, with strings marshalled as BSTRs and object results returned
 * as COM interfaces.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("1FAF02F8-A7D3-41F1-9210-A3B12046F136")]
    public interface ISDBApplication
    {
        /// <summary>
        /// InternalCall members have no managed body; the runtime forwards each call to the COM
        /// object.
        /// </summary>
        [DispId(1)]
        string VersionString
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(5)]
        SDBPlayer Player
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(6)]
        SDBIniFile IniFile
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(9)]
        SDBDatabase Database
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(9)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// C# callers index the interface by title, as app[title]; IndexerName gives the accessor
        /// the name PlaylistByTitle in metadata.
        /// </summary>
        [IndexerName("PlaylistByTitle")]
        [DispId(204)]
        SDBPlaylist this[[In][MarshalAs(UnmanagedType.BStr)] string Title]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(204)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(208)]
        bool IsRunning
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(208)]
            get;
        }

        [DispId(213)]
        SDBSongData NewSongData
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(213)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(217)]
        SDBTools Tools
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(217)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(218)]
        SDBSongList NewSongList
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(218)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(223)]
        void ProcessMessages();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(230)]
        bool IsKnownFileType([In][MarshalAs(UnmanagedType.BStr)] string Filename);

        [DispId(233)]
        string EqualizerPath
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(233)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Looks a playlist up by integer ID under dispatch ID 249, next to the title-keyed indexer
        /// above; SpecialName marks it as an accessor-style method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(249)]
        [return: MarshalAs(UnmanagedType.Interface)]
        SDBPlaylist get_PlaylistByID([In] int ID);
    }

    /// <summary>
    /// Handlers take no arguments and return nothing, so they learn only that the event fired.
    /// </summary>
    public delegate void ISDBApplicationEvents_OnNowPlayingModifiedEventHandler();
}
