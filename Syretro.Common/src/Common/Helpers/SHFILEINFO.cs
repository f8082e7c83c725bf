using System;
using System.Runtime.InteropServices;

namespace Syretro.Common.Helpers
{
    /// <summary>
    /// Contains information about a file object.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHFILEINFO
    {
        /// <summary>
        /// The icon handle belongs to the caller once filled in and must be released by it.
        /// </summary>
        public IntPtr hIcon;			// out: icon

        public int iIcon;				// out: icon index

        public uint dwAttributes;		// out: SFGAO_ flags

        /// <summary>
        /// The size is fixed by the native struct layout; changing either SizeConst breaks the
        /// marshalled size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260/*MAX_PATH*/)]
        public string szDisplayName;	// out: display name (or path)

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;		// out: type name
    }
}
