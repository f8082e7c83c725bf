using System;
using System.Text;

namespace Syretro.Core
{
    public static class StaticResources
    {
        public static readonly uint CC_SHA256_DIGEST_LENGTH = 32;

        /// <summary>
        /// Each marker keeps only the first four UTF-8 bytes of the joined text, read in machine
        /// byte order. Text shorter than four bytes throws at type initialisation. Two texts that
        /// share their first four bytes give the same marker, so they could not be told apart.
        /// </summary>
        public static readonly uint ENSyretroHeader = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.SyretroHeader), 0); //syretro archive magic cookie
        public static readonly uint ENHeaderLocalFile = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFileHeader), 0); //local file magic cookie
        public static readonly uint ENHeaderDirectory = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.DirectoryHeader), 0); //directory magic cookie
        public static readonly uint ENHeaderLocator = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.DirectoryLocatorHeader), 0); //directory locator magic cookie

        /// <summary>
        /// File header element markers. A value read from disk is matched against these, so
        /// changing the source text breaks reading of existing archives.
        /// </summary>
        public static readonly uint ENHeaderElementFileType = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFileType), 0); //file header element
        public static readonly uint ENHeaderElementFileSize = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFileSize), 0); //file header element
        public static readonly uint ENHeaderElementFilePath = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFilePath), 0); //file header element
        public static readonly uint ENHeaderElementFilePerm = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
           +    Strings.LocalFilePerm), 0); //file header element
        public static readonly uint ENHeaderElementFileOwner = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFileOwner), 0); //file header element
        public static readonly uint ENHeaderElementFileGroup = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFileGroup), 0); //file header element
        public static readonly uint ENHeaderElementFileMDat = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFileMDat), 0); //file header element
        public static readonly uint ENHeaderElementFileCDat = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
           +    Strings.LocalFileCDat), 0); //file header element
        public static readonly uint ENHeaderElementFileUTI = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
           +    Strings.LocalFileUTI), 0); //file header element
        public static readonly uint ENHeaderElementFileHMAC = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
           +    Strings.LocalFileHMAC), 0); //file header element
        public static readonly uint ENHeaderElementFileFlags = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFileFlags), 0); //file header element
        public static readonly uint ENHeaderElementFileCSize = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFileCompressedSize), 0); //file header element
        public static readonly uint ENHeaderElementLinkDestination = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFileLinkDestination), 0); //file header element
        public static readonly uint ENHeaderElementExAttrs = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
           +    Strings.LocalFileEAAttrs), 0); //file header element
        public static readonly uint ENHeaderElementExSecOptions = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFileSecOptions), 0); //file header element
        public static readonly uint ENHeaderElementFileLocator = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFileLocator), 0); //file header element
        public static readonly uint ENHeaderElementPadding = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.LocalFilePadding), 0); //file header element

        /// <summary>
        /// Directory header element markers. The same four-byte and byte-order rules as the file
        /// markers apply.
        /// </summary>
        public static readonly uint ENHeaderElementDirLocator = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.DirectoryLocator), 0); //directory header element
        public static readonly uint ENHeaderElementDirFlags = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.DirectoryFlags), 0); //directory header element
        public static readonly uint ENHeaderElementMasterSalt = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.DirectoryMasterSalt), 0); //directory header element
        public static readonly uint ENHeaderElementDirLocatorSize = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.DirectoryLocatorSize), 0); //directory header element
        public static readonly uint ENHeaderElementDirLocatorVer = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.DirectoryLocatorVer), 0); //directory header element
        public static readonly uint ENHeaderElementPasswordHint = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.DirectoryPasswordHint), 0); //directory header element
        public static readonly uint ENHeaderElementArchivePreview = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.DirectoryArchivePreview), 0); //directory header element
        public static readonly uint ENHeaderElementDirHMAC = BitConverter.ToUInt32(Encoding.UTF8.GetBytes(Strings.EN
            +   Strings.DirectoryHMAC), 0);
        /// <summary>
        /// This is a fixed 64-bit value, not derived from text. It is compared as a whole ulong,
        /// unlike the four-byte markers above.
        /// </summary>
        public static readonly ulong ENHeaderElementDirLocatorR1 = 0x3145565245534552;

        /// <summary>
        /// Item type codes stored as a single byte. Readers that get any other value should report
        /// ENEncryptedArchiveUnknownItemType.
        /// </summary>
        public static readonly byte ENHeaderFileTypeRegular = 0;
        public static readonly byte ENHeaderFileTypeDirectory = 1;
        public static readonly byte ENHeaderFileTypeSymLink = 2;

        /// <summary>
        /// These are bit flags and may be combined. For example, encrypted and compressed files
        /// give 0x01 | 0x10 = 0x11.
        /// </summary>
        public static readonly uint ENFlagEncryptFiles = 0x01; //regular file content is encrypted
        public static readonly uint ENFlagEncryptDirectory = 0x02; //directory will be encrypted
        public static readonly uint ENFlagHmacFiles = 0x04; //HMAC is calculated on regular files
        public static readonly uint ENFlagHmacDirectory = 0x08; //HMAC is calculated on directory
        public static readonly uint ENFlagCompressFiles = 0x10; //regular file content is compressed

        /// <summary>
        /// These are cipher selector values, not bits. 0x03 equals 0x01 | 0x02, so test them with
        /// equality, never with a bitwise AND. They reuse the values of the option flags above, so
        /// they must be kept in a separate field. Key sizes are 16, 24 and 32 bytes.
        /// </summary>
        public static readonly uint ENFlagAES128 = 0x01; //AES with 128-bit key in CBC mode is used for newly added files
        public static readonly uint ENFlagAES192 = 0x02; //AES with 192-bit key in CBC mode is used for newly added files
        public static readonly uint ENFlagAES256 = 0x03; //AES with 256-bit key in CBC mode is used for newly added files


        //encryption parameters
        public static readonly uint ENCR_BLOCK_SIZE = 16; //AES block size
        /// <summary>
        /// Changing any encryption parameter below changes the keys, IVs or layout derived for
        /// existing archives, so those archives would no longer open.
        /// </summary>
        public static readonly uint ENCR_BASE_KEY_SIZE = 16; //base key length
        /// <summary>
        /// The iteration count feeds key derivation. Raising it slows archive opening in
        /// proportion: 8192 rounds take about twice as long.
        /// </summary>
        public static readonly uint ENCR_PBKDF2_ROUNDS = 4096; //number of PBKDF2 iterations
        /// <summary>
        /// This equals ENCR_BLOCK_SIZE (16), so one salt-sized value can also serve as a full
        /// AES-CBC IV.
        /// </summary>
        public static readonly uint ENCR_SALT_LENGTH = 16; //salt length (both for KDF and file IV)
        public static readonly uint ENCR_HMAC_KEY_LEN = 16; //HMAC key length
        /// <summary>
        /// This must stay declared after CC_SHA256_DIGEST_LENGTH. Static readonly fields are
        /// initialised in text order, so moving the source field below would leave this at 0.
        /// </summary>
        public static readonly uint ENCR_HMAC_LEN = CC_SHA256_DIGEST_LENGTH; //length of a full HMAC - do not change!

        /// <summary>
        /// 16384 is 1024 AES blocks of 16 bytes each, so every full chunk stays block-aligned.
        /// </summary>
        public static readonly uint OUTPUT_BLOCK_SIZE = 16384; //encryption/decryption block size

        /// <summary>
        /// These are key texts for progress and error details. Readers look them up by exact text,
        /// so renaming one silently breaks the lookup.
        /// </summary>
        public static readonly string kEncryptedArchiveOperation = "Operation";
        public static readonly string kEncryptedArchiveItem = "Item";
        public static readonly string kEncryptedArchiveError = "Error";
        public static readonly string kEncryptedArchiveUnderlyingError = "Underlying error";
        public static readonly string kEncryptedArchiveItemProgress = "Per-item progress";
        public static readonly string kEncryptedArchiveTotalProgress = "Total progress";

        /// <summary>
        /// These are the user-visible operation texts reported under kEncryptedArchiveOperation.
        /// </summary>
        public static readonly string kEncryptedArchiveOperationAddition = "Adding items...";
        public static readonly string kEncryptedArchiveOperationSaving = "Saving archive...";
        public static readonly string kEncryptedArchiveOperationExtraction = "Extracting items...";
        public static readonly string kEncryptedArchiveOperationOpening = "Opening archive...";

        public static readonly string ENEncryptedArchiveErrorDomain = "com.example.Syretro.Error";

        /// <summary>
        /// Error codes are grouped by range: 1000 is cancellation, 1001–1009 are adding, 1101–1107
        /// are opening and 1201–1212 are extraction. A new code should go in its group's range, and
        /// existing numbers must not be reused.
        /// </summary>
        public static readonly int ENEncryptedArchiveErrorOperationCancelled = 1000;

        //adding
        public static readonly int ENEncryptedArchiveFileCreationFailed = 1001;
        public static readonly int ENEncryptedArchiveFileOpeningFailed = 1002;
        public static readonly int ENEncryptedArchiveFileReadingFailed = 1003;
        public static readonly int ENEncryptedArchiveLocalHeaderCreationFailed = 1004;
        public static readonly int ENEncryptedArchiveDirectoryHeaderCreationFailed = 1005;
        public static readonly int ENEncryptedArchiveDirectoryEncryptionFailed = 1006;
        public static readonly int ENEncryptedArchiveEncryptionFailed = 1007;
        public static readonly int ENEncryptedArchiveCompressionFailed = 1008;

        public static readonly int ENEncryptedArchiveErrorDirectoryHMACMismatch = 1009;

        //opening
        public static readonly int ENEncryptedArchiveOpeningFailed = 1101;
        /// <summary>
        /// This is raised when a read value does not match ENSyretroHeader or another expected
        /// marker.
        /// </summary>
        public static readonly int ENEncryptedArchiveMagicCheckFailed = 1102;
        public static readonly int ENEncryptedArchiveInvalidDirectoryLocatorSize = 1103;
        public static readonly int ENEncryptedArchiveInvalidDirectoryLocator = 1104;
        public static readonly int ENEncryptedArchiveUnsupportedVersion = 1105;
        public static readonly int ENEncryptedArchiveInvalidDirectoryRecord = 1106;
        public static readonly int ENEncryptedArchiveInvalidEncryptionSettings = 1107;

        //extracting
        public static readonly int ENEncryptedArchiveArchiveNotOpened = 1201;
        public static readonly int ENEncryptedArchiveNoOutputDirectory = 1202;
        public static readonly int ENEncryptedArchiveUnknownItemType = 1203;
        public static readonly int ENEncryptedArchiveCannotCreateExtractionFile = 1204;
        public static readonly int ENEncryptedArchiveCannotReadLocalHeader = 1205;
        public static readonly int ENEncryptedArchiveInvalidLocalHeader = 1206;
        public static readonly int ENEncryptedArchiveItemExtractionFailed = 1207;
        public static readonly int ENEncryptedArchiveDecryptionFailed = 1208;
        public static readonly int ENEncryptedArchiveNoPasswordSpecified = 1209;
        public static readonly int ENEncryptedArchiveInvalidPassword = 1210;
        public static readonly int ENEncryptedArchiveDecompressionFailed = 1211;
        public static readonly int ENEncryptedArchiveHMACCheckFailed = 1212;
    }
}
