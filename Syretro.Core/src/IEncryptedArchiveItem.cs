/*
 * Describes one archive entry: its paths, metadata keyed by EncryptedFileAttributes, link target,
 * the positions of its local header and data in the archive, its sizes with and without
 * compression, and an HMAC.
 */
using System.Collections.Generic;

namespace Syretro.Core
{
    public interface IEncryptedArchiveItem
    {
        string Path { get; set; }
        string RealPath { get; set; }
        /// <summary>
        /// Values are typed object, so a reader must cast each one to the type stored under that
        /// key.
        /// </summary>
        Dictionary<EncryptedFileAttributes, object> Attributes { get; set; }
        Dictionary<object, object> ExtendedAttributes { get; set; }
        byte[] ExtendedSecurityOptions { get; set; }
        string UTI { get; set; }
        string LinkDestination { get; set; }
        ulong Size { get; set; }
        ulong LocalHeaderPosition { get; set; }
        ulong FileDataPosition { get; set; }
        bool Compressed { get; set; }
        ulong CompressedSize { get; set; }
        byte[] Hmac { get; set; }

        /// <summary>
        /// Reports success as its return value; error is an ordinary parameter, not out or ref, so
        /// the caller has to create it before the call.
        /// </summary>
        bool ItemFromPath(string aPath, EncryptedError error);
    }
}
