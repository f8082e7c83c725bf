/*
 * Distinguishes a closed folder from an open one; Closed is the default value 0.
 */
namespace Syretro.Common.Helpers
{
    public enum FolderType
    {
        Closed,
        Open
    }
}
