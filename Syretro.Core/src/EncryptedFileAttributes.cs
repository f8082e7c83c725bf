/*
 * Names the metadata kept for each archive item: type, size, creation and modification dates,
 * owner, group and permissions.
 */
namespace Syretro.Core
{
    /// <summary>
    /// Keys of EncryptedArchiveItem.Attributes.
    /// </summary>
    public enum EncryptedFileAttributes
    {
        FileType,
        FileSize,
        FileCreationDate,
        FileModificationDate,
        FileOwnerAccountID,
        FileGroupOwnerAccountID,
        FilePosixPermissions
    }
}
