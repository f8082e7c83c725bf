/*
 * Holds the two-letter codes that name each record and field of the archive format: the top-level
 * headers, the fields of a local file entry, and the fields of the directory and its locator.
 */
namespace Syretro.Core
{
    /// <summary>
    /// Source texts of the format's markers: each marker is the first four UTF-8 bytes of
    /// EN + one member, so every member gives a distinct two-byte tail. Archives already written
    /// depend on these texts: do not change them.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Shared prefix. Every member is two ASCII letters, so EN plus a member is four characters
        /// and four UTF-8 bytes: EN + SY gives ENSY. A longer or non-ASCII member would be cut at
        /// four bytes and could collide with another marker.
        /// </summary>
        public static readonly string EN = "EN";

        /// <summary>
        /// Markers for the archive's main records.
        /// </summary>
        public static readonly string SyretroHeader = "SY";
        public static readonly string LocalFileHeader = "LF";
        public static readonly string DirectoryHeader = "DH";
        public static readonly string DirectoryLocatorHeader = "DL";

        /// <summary>
        /// Field tags inside a local file entry; each must stay distinct from every other member
        /// here.
        /// </summary>
        public static readonly string LocalFileType = "FT";
        public static readonly string LocalFileSize = "FS";
        public static readonly string LocalFilePath = "FP";
        public static readonly string LocalFilePerm = "PM";
        public static readonly string LocalFileOwner = "OW";
        public static readonly string LocalFileGroup = "GR";
        public static readonly string LocalFileMDat = "MD";
        public static readonly string LocalFileCDat = "CD";
        public static readonly string LocalFileUTI = "UT";
        public static readonly string LocalFileHMAC = "FH";
        public static readonly string LocalFileFlags = "FF";
        public static readonly string LocalFileCompressedSize = "CS";
        public static readonly string LocalFileLinkDestination = "LD";
        public static readonly string LocalFileEAAttrs = "EA";
        public static readonly string LocalFileSecOptions = "SO";
        public static readonly string LocalFileLocator = "FL";
        public static readonly string LocalFilePadding = "PD";

        /// <summary>
        /// Field tags of the directory and its locator record.
        /// </summary>
        public static readonly string DirectoryLocator = "DR";
        public static readonly string DirectoryFlags = "DF";
        public static readonly string DirectoryMasterSalt = "MS";
        public static readonly string DirectoryLocatorSize = "LS";
        public static readonly string DirectoryLocatorVer = "LV";
        public static readonly string DirectoryPasswordHint = "PH";
        public static readonly string DirectoryArchivePreview = "AP";
        public static readonly string DirectoryHMAC = "DM";
    }
}
