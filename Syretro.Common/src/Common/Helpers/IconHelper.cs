using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using Syretro.Machine;

namespace Syretro.Common.Helpers
{
    /// <summary>
    /// The shell's icon of a file or folder, taken from the system image list of the asked size.
    /// </summary>
    public static class IconHelper
    {
        private const uint SHGFI_OPENICON = 0x2;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint SHGFI_SYSICONINDEX = 0x4000;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string path, uint fileAttributes, ref SHFILEINFO info, uint infoSize, uint flags);

        /// <summary>
        /// Exported by ordinal only before Windows Vista.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#727")]
        private static extern int SHGetImageList(int imageList, ref Guid riid, out INativeImageList result);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// A file's own icon, or for a folder (isFile false) the shell's closed or open folder
        /// icon. The returned icon belongs to the caller.
        /// </summary>
        public static Icon GetIcon(string path, bool isFile, IconSize size, FolderType folderType)
        {
            var flags = SHGFI_SYSICONINDEX;
            if (!isFile)
                flags |= SHGFI_USEFILEATTRIBUTES | (folderType == FolderType.Open ? SHGFI_OPENICON : 0);

            var info = new SHFILEINFO();
            if (SHGetFileInfo(path, isFile ? 0 : FILE_ATTRIBUTE_DIRECTORY, ref info, (uint)Marshal.SizeOf(info), flags) == IntPtr.Zero)
                throw new Win32Exception();

            // SHIL_SMALL (1), SHIL_LARGE (0), SHIL_EXTRALARGE (2) and SHIL_JUMBO (4), in IconSize's order.
            var imageListKinds = new[] { 1, 0, 2, 4 };
            var riid = typeof(INativeImageList).GUID;
            INativeImageList imageList;
            Marshal.ThrowExceptionForHR(SHGetImageList(imageListKinds[(int)size], ref riid, out imageList));

            try
            {
                var iconHandle = IntPtr.Zero;
                Marshal.ThrowExceptionForHR(imageList.GetIcon(info.iIcon, (int)ImageListDrawItemConstants.ILD_TRANSPARENT, ref iconHandle));

                var icon = (Icon)Icon.FromHandle(iconHandle).Clone();
                DestroyIcon(iconHandle);
                return icon;
            }
            finally
            {
                Marshal.ReleaseComObject(imageList);
            }
        }
    }
}
