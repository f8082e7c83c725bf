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
    }
}
