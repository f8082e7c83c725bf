using System.Collections.Generic;

namespace Syretro.Core
{
    /// <summary>
    /// An encrypted archive file: created from files and folders, or opened to read its hint and
    /// preview, then, with the password, its items, which can be extracted. All calls are
    /// synchronous and report to Delegate; a false result leaves the reason in LastError.
    /// </summary>
    public interface IEncryptedArchive
    {
        string ArchivePath { get; }
        IEncryptedArchiveDelegate Delegate { get; set; }
        string PasswordHint { get; }
        byte[] Preview { get; }
        List<IEncryptedArchiveItem> Items { get; }
        ulong TotalSize { get; }
        EncryptedError LastError { get; }

        bool Create(IEnumerable<string> entries, string password, string hint, byte[] preview);
        bool Open();
        bool ReadDirectory(string password);
        bool ExtractAll(string outputDirectory);
        void Cancel();
    }
}
