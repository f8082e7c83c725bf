using System;

namespace Syretro.Common.Helpers
{
    /// <summary>
    /// Values mirror the native draw flags and are combined bitwise, so keep the hex values
    /// unchanged.
    /// </summary>
    [Flags]
    public enum ImageListDrawItemConstants
    {
        ILD_NORMAL = 0x00000000,        // Draw the icon using the mask.
        ILD_TRANSPARENT = 0x00000001,   // Draw transparent.
        ILD_BLEND25 = 0x00000002,       // Draw the icon's blend color with 25% of the icon's color. This value is not supported under comctl32 version 6.10 or later.
        ILD_SELECTED = 0x00000004,      // Draw the icon's blend color with 50% of the icon's color. This value is not supported under comctl32 version 6.10 or later.
        ILD_MASK = 0x00000010,          // Apply the mask.
        /// <summary>
        /// Has no comment of its own; it is a separate bit that can be combined with the others.
        /// </summary>
        ILD_IMAGE = 0x00000020,
        ILD_ROP = 0x00000040,
        ILD_PRESERVEALPHA = 0x00001000, // Preserve alpha even if the ILS_ALPHA style is not specified.
        ILD_SCALE = 0x00002000,         // Scale the image to cx, cy instead of clipping it.
        ILD_DPISCALE = 0x00004000       // Scale the image to the current DPI of the display.
    }
}
