namespace Syretro.Converters
{
    public class DPIAwareImageSourceConverter
    {
        /// <summary>
        /// Windows' scaling steps, in percent.
        /// </summary>
        private static readonly int[] KnownDpiRatios = { 100, 125, 150, 200 };

        /// <summary>
        /// The largest known scaling step that does not exceed the given scaling in percent, and
        /// 100 below that: 150 gives 150, 175 gives 150, 90 gives 100.
        /// </summary>
        public static int GetKnownDpiRatio(int dpiPercent)
        {
            var result = KnownDpiRatios[0];
            foreach (var ratio in KnownDpiRatios)
                if (ratio <= dpiPercent)
                    result = ratio;
            return result;
        }
    }
}
