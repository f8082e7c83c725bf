/*
 * Names Windows releases; Unknown holds 0, so an unset value falls back to it. Values follow
 * declaration order, so inserting a member renumbers every later one.
 */
namespace Syretro.Common.Helpers
{
    public enum ReadableOSVersion
    {
        Unknown,
        WindowsNT3_51,
        WindowsNT4_0,
        WindowsNT4_0Server,
        Windows95,
        Windows95OSR2,
        Windows98,
        Windows98SecondEdition,
        WindowsMe,
        Windows2000,
        WindowsXP,
        WindowsServer2003,
        WindowsVista,
        WindowsServer2008,
        WindowsSeven,
        WindowsServer2008R2,
        WindowsEight,
        WindowsEightServer
    }
}
