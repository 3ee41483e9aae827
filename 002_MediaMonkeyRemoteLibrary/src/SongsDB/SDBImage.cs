using System.Runtime.InteropServices;

namespace SongsDB
{
    [ComImport]
    [Guid("16090875-2420-4EBC-9ED8-A3D319D799EA")]
    public interface SDBImage
    {
        /// <summary>
        /// The encoded picture (JPEG, PNG, ...).
        /// </summary>
        byte[] ImageData { get; }
    }
}
