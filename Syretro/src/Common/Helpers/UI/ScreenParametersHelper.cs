using System;
using System.Drawing;

namespace Syretro.Common.Helpers.UI
{
    public static class ScreenParametersHelper
    {
        /// <summary>
        /// Dots per inch of the screen, 96 at 100% scaling.
        /// </summary>
        public class Dpi
        {
            public int Horizontal { get; set; }
            public int Vertical { get; set; }
        }

        /// <summary>
        /// The system DPI, read from the screen's device context.
        /// </summary>
        public static Dpi GetCurrentDpi()
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                return new Dpi { Horizontal = (int)graphics.DpiX, Vertical = (int)graphics.DpiY };
        }
    }
}
