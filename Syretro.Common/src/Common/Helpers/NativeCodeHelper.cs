using System.Runtime.InteropServices;

namespace Syretro.Common.Helpers
{
    public static class NativeCodeHelper
    {
        /// <summary>
        /// The session attached to the physical console, or uint.MaxValue when there is none.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Frees a GDI object, such as the HBITMAP that Bitmap.GetHbitmap hands to its caller.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(System.IntPtr handle);
    }
}
