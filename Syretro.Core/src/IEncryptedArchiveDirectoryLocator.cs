/*
 * Describes the record that locates an archive's directory by position and size, along with its
 * version, flags, hint, salt, HMAC and preview; Save turns it into bytes and Load reads it back.
 */
namespace Syretro.Core
{
    public interface IEncryptedArchiveDirectoryLocator
    {
        ulong DirectoryPosition { get; set; }
        ulong DirectorySize { get; set; }
        ulong Reserved1 { get; set; }
        ulong Reserved2 { get; set; }
        uint Version { get; set; }
        uint Flags { get; set; }
        string PasswordHint { get; set; }
        byte[] Salt { get; set; }
        byte[] Hmac { get; set; }
        byte[] Preview { get; set; }

        byte[] Save();
        bool Load(byte[] aData);
    }
}
