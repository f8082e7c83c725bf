/*
 * Holds the metadata of one archive entry: its archive path and on-disk path, an attribute
 * dictionary keyed by EncryptedFileAttributes, extended attributes and security options, sizes,
 * HMAC, and the positions of its local header and data. All properties are plain fields with no
 * validation. ItemFromPath fills the paths, file type, dates and size from the file system, using
 * FileInfo for files and Directory.Exists to recognise folders.
 */
using System.Collections.Generic;
using System.IO;

namespace Syretro.Core
{
    public class EncryptedArchiveItem : IEncryptedArchiveItem
    {
        private string m_path;
        private string m_fs_path;
        private Dictionary<EncryptedFileAttributes, object> m_attributes;
        private Dictionary<object, object> m_ext_attributes;
        private byte[] m_ext_security_options;
        private string m_uti;
        private string m_symlink_destination;
        private ulong m_size;
        private ulong m_lf_position;
        private ulong m_d_position;
        private bool m_compressed;
        private ulong m_compressed_size;
        private byte[] m_hmac;

        /// <summary>
        /// Strings start empty, both dictionaries start empty but non-null, and byte arrays start
        /// null; LinkDestination is not assigned and so starts null.
        /// </summary>
        public EncryptedArchiveItem()
        {
            m_path = string.Empty;
            m_fs_path = string.Empty;
            m_attributes = new Dictionary<EncryptedFileAttributes, object>();
            m_ext_attributes = new Dictionary<object, object>();
            m_ext_security_options = null;
            m_uti = string.Empty;
            m_size = 0;
            m_lf_position = 0;
            m_d_position = 0;
            m_compressed = false;
            m_compressed_size = 0;
            m_hmac = null;
        }

        public string Path
        {
            get { return m_path; }
            set { m_path = value; }
        }

        public string RealPath
        {
            get { return m_fs_path; }
            set { m_fs_path = value; }
        }

        public Dictionary<EncryptedFileAttributes, object> Attributes
        {
            get { return m_attributes; }
            set { m_attributes = value; }
        }

        public Dictionary<object, object> ExtendedAttributes
        {
            get { return m_ext_attributes; }
            set { m_ext_attributes = value; }
        }

        public byte[] ExtendedSecurityOptions
        {
            get { return m_ext_security_options; }
            set { m_ext_security_options = value; }
        }

        public string UTI
        {
            get { return m_uti; }
            set { m_uti = value; }
        }

        public string LinkDestination
        {
            get { return m_symlink_destination; }
            set { m_symlink_destination = value; }
        }

        public ulong Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public ulong LocalHeaderPosition
        {
            get { return m_lf_position; }
            set { m_lf_position = value; }
        }

        public ulong FileDataPosition
        {
            get { return m_d_position; }
            set { m_d_position = value; }
        }

        public bool Compressed
        {
            get { return m_compressed; }
            set { m_compressed = value; }
        }

        public ulong CompressedSize
        {
            get { return m_compressed_size; }
            set { m_compressed_size = value; }
        }

        public byte[] Hmac
        {
            get { return m_hmac; }
            set { m_hmac = value; }
        }

        /// <summary>
        /// Fills this item from a file or folder on disk; returns false if FileInfo cannot be built
        /// for the path or nothing is there, and the error argument is never written.
        /// </summary>
        public bool ItemFromPath(string aPath, EncryptedError error)
        {
            FileInfo finfo = null;
            try
            {
                finfo = new FileInfo(aPath);
            }
            catch (System.Exception)
            {
                return false;
            }
            // FileInfo.Exists is false for a folder, so Directory.Exists is checked as well to
            // accept directories.
            if (!finfo.Exists && !Directory.Exists(aPath))
                return false;

            byte? ft = StaticResources.ENHeaderFileTypeRegular;
            // A folder selects the directory branch whatever other flags it has; for anything else
            // the match is on the whole attribute set, and an unlisted value stays regular.
            switch (Directory.Exists(aPath) ? FileAttributes.Directory : finfo.Attributes)
            {
                case FileAttributes.Directory:
                    ft = StaticResources.ENHeaderFileTypeDirectory;
                    break;
                case FileAttributes.Archive:
                case FileAttributes.Normal:
                case FileAttributes.Compressed:
                case FileAttributes.Encrypted:
                    ft = StaticResources.ENHeaderFileTypeRegular;
                    break;
                default:
                    break;
            }
            if (ft != StaticResources.ENHeaderFileTypeRegular && ft != StaticResources.ENHeaderFileTypeDirectory && ft != StaticResources.ENHeaderFileTypeSymLink)
                return false; // unknown file type

            // Every false return comes before this point, so a failed call leaves the item
            // unchanged. Path and RealPath both take the input string as given, relative or
            // absolute.
            RealPath = aPath;
            Path = aPath;
            // Attributes are set key by key into the existing dictionary, so keys from an earlier
            // use of this item remain unless overwritten here.
            Attributes[EncryptedFileAttributes.FileType] = ft;

            // A symbolic-link type skips the date, size and owner attributes and only sets Size to
            // zero.
            if (ft == StaticResources.ENHeaderFileTypeSymLink)
            {
                Size = 0;
            }
            else
            {
                // Dates are stored as boxed UTC DateTime values taken from FileInfo.
                Attributes[EncryptedFileAttributes.FileCreationDate] = finfo.CreationTimeUtc;
                Attributes[EncryptedFileAttributes.FileModificationDate] = finfo.LastWriteTimeUtc;

                if (ft == StaticResources.ENHeaderFileTypeRegular)
                {
                    Attributes[EncryptedFileAttributes.FileSize] = (ulong)finfo.Length;
                }
                else
                {
                    Attributes[EncryptedFileAttributes.FileSize] = 0;
                }

                // Owner IDs and POSIX permissions are not read from the file; fixed values are
                // stored, and the cast keeps the permission's boxed type ushort.
                Attributes[EncryptedFileAttributes.FileGroupOwnerAccountID] = null;
                Attributes[EncryptedFileAttributes.FileOwnerAccountID] = null;
                Attributes[EncryptedFileAttributes.FilePosixPermissions] = (ushort)0;

                // Size mirrors the FileSize attribute: the length in bytes for a regular file,
                // zero for a folder.
                if (ft == StaticResources.ENHeaderFileTypeRegular)
                {
                    Size = (ulong)finfo.Length;
                }
                else
                {
                    Size = 0;
                }
            }

            return true;
        }
    }
}
