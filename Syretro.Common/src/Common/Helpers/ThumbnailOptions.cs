using System;

namespace Syretro.Common.Helpers {
    /// <summary>
    /// Options to specify the size of image to be returned
    /// </summary>
    [Flags]
    public enum ThumbnailOptions
    {
        /// <summary>
        /// Bit flags to be OR-ed together; None is zero so that it never overlaps another option.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// return a larger image if area provided is larger
        /// </summary>
        BiggerSizeOk = 0x01,
        /// <summary>
        /// return only memory based bitmap
        /// </summary>
        InMemoryOnly = 0x02,
        /// <summary>
        /// return only icon based thumbnail not if one available - in windows 2000 and XP this 
        /// will not return only extracted icons not registered
        /// </summary>
        IconOnly = 0x04,
        /// <summary>
        /// return only if a thumbnail is available - no generic icons will be returned
        /// if no thumbnail is available
        /// </summary>
        ThumbnailOnly = 0x08,
        /// <summary>
        /// if this flag is specified then return image only if it is in cache - otherwise
        /// it will extract the thumbnail
        /// </summary>
        InCacheOnly = 0x10
    }
}
