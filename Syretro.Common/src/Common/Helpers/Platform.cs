/*
 * Processor architecture; Unknown is 0, so an unset value reads as Unknown.
 */
namespace Syretro.Common.Helpers
{
    public enum Platform
    {
        Unknown,
        X86,
        X64
    }
}
