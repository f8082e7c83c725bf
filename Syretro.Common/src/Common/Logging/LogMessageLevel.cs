/*
 * Byte-sized verbosity levels: Disabled is 0 and each later member is one higher, up to Full at 4.
 */
namespace Syretro.Common.Logging
{
    public enum LogMessageLevel : byte
    {
        Disabled = 0x00,
        Critical,
        Normal,
        Detailed,
        Full
    }
}
