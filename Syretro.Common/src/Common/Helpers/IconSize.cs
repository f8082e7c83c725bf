/*
 * Names four icon sizes; Small is the default value 0.
 */
namespace Syretro.Common.Helpers
{
    public enum IconSize
    {
        Small,
        Large,
        ExtraLarge,
        Jumbo
    }
}
