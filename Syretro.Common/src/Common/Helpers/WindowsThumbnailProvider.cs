using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Syretro.Common.Helpers
{
    /// <summary>
    /// The shell's thumbnail of a file or folder (the picture Explorer shows), through the shell
    /// item image factory of Windows Vista and later.
    /// </summary>
    public static class WindowsThumbnailProvider
    {
        private const string ShellItemImageFactoryGuid = "bcc18b79-ba16-442f-80c4-8a59c30c463b";

        [ComImport, Guid(ShellItemImageFactoryGuid), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            /// <summary>
            /// The options are the native SIIGBF flags, which ThumbnailOptions mirrors bit for bit.
            /// </summary>
            [PreserveSig]
            int GetImage(NativeSize size, ThumbnailOptions flags, out IntPtr bitmapHandle);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeSize
        {
            public int Width;
            public int Height;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(string path, IntPtr bindContext, ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out IShellItemImageFactory factory);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr handle);

        public static Bitmap GetThumbnail(string fileName, int width, int height, ThumbnailOptions options)
        {
            var riid = new Guid(ShellItemImageFactoryGuid);
            IShellItemImageFactory factory;
            SHCreateItemFromParsingName(System.IO.Path.GetFullPath(fileName), IntPtr.Zero, ref riid, out factory);

            try
            {
                IntPtr bitmapHandle;
                var result = factory.GetImage(new NativeSize { Width = width, Height = height }, options, out bitmapHandle);
                if (result != 0)
                    Marshal.ThrowExceptionForHR(result);

                try
                {
                    return FromBitmapHandle(bitmapHandle);
                }
                finally
                {
                    DeleteObject(bitmapHandle);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(factory);
            }
        }

        /// <summary>
        /// Image.FromHbitmap drops the alpha channel of a 32-bit bitmap, so its bits are read again
        /// as ARGB and copied into a bitmap of their own.
        /// </summary>
        private static Bitmap FromBitmapHandle(IntPtr bitmapHandle)
        {
            var bitmap = Image.FromHbitmap(bitmapHandle);
            if (Image.GetPixelFormatSize(bitmap.PixelFormat) < 32)
                return bitmap;

            using (bitmap)
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
                try
                {
                    using (var argb = new Bitmap(data.Width, data.Height, data.Stride, PixelFormat.Format32bppArgb, data.Scan0))
                        return new Bitmap(argb);
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }
        }
    }
}
