/*
 * Writes and reads a password-protected archive of files and folders. Create gathers the entries
 * into m_items and derives keys from the password and a fresh salt. It then streams each item's
 * data after its local header and appends the encrypted directory and the locator. Open reads only
 * the locator, ReadDirectory decrypts and checks the directory into m_items, and ExtractAll works
 * from those items. Each public operation reports to m_delegate and leaves its failure in
 * LastError; m_stage holds the error code under which an exception in the current step is
 * reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Syretro.Core
{
    /// <summary>
    /// The archive engine. Layout: ENSyretroHeader; per item a local header (ENHeaderLocalFile,
    /// FileType, FileFlags) and, for a regular file, its data (IV + AES-CBC of the Deflate output);
    /// the directory (IV + AES-CBC of ENHeaderDirectory, the item count and one record per item);
    /// the locator of EncryptedArchiveDirectoryLocator.Save, whose last 4 bytes are its size.
    /// The locator holds the option flags, the cipher selector in Reserved2 and the HMAC of the
    /// stored directory; each record holds the HMAC of its stored data (IV included).
    /// Cancel may be called from any thread and stays in force for this instance: the running and
    /// any later Create or ExtractAll end with ENEncryptedArchiveErrorOperationCancelled.
    /// A failed or cancelled Create deletes the archive it was writing; a failed or cancelled
    /// ExtractAll deletes the file it was writing, and the items extracted before it stay.
    /// </summary>
    public class EncryptedArchive : IEncryptedArchive
    {
        /// <summary>
        /// Open rejects any locator whose Version differs from this value.
        /// </summary>
        private static readonly uint ArchiveVersion = 1;
        /// <summary>
        /// Create turns on every option. ReadDirectory and ExtractAll follow whatever flags the
        /// stored locator carries, not this value.
        /// </summary>
        private static readonly uint CreateFlags = StaticResources.ENFlagEncryptFiles | StaticResources.ENFlagEncryptDirectory
            | StaticResources.ENFlagHmacFiles | StaticResources.ENFlagHmacDirectory | StaticResources.ENFlagCompressFiles;

        private string m_path;
        private IEncryptedArchiveDelegate m_delegate;
        /// <summary>
        /// Holds the salt, flags, cipher selector and directory position. Has, DeriveKeys and the
        /// directory reads all read it, so they need Open or Create to have run first.
        /// </summary>
        private EncryptedArchiveDirectoryLocator m_locator;
        private List<IEncryptedArchiveItem> m_items;
        /// <summary>
        /// Replaced by each Fail, so it holds the most recent failure; Begin, Open and
        /// ReadDirectory clear it at their start.
        /// </summary>
        private EncryptedError m_error;
        private string m_operation;
        /// <summary>
        /// The error code to report if the current step throws. Each step sets it before it starts,
        /// and the catch blocks pass it to Fail.
        /// </summary>
        private int m_stage;
        /// <summary>
        /// m_key and m_hmac_key come from DeriveKeys and stay set after the call; Cipher and the
        /// HMAC checks use whatever the last derivation produced.
        /// </summary>
        private byte[] m_key;
        private byte[] m_hmac_key;
        /// <summary>
        /// Byte counts for overall progress: m_total is the sum of the item sizes and m_done grows
        /// in Copy as plain bytes pass through.
        /// </summary>
        private ulong m_total;
        private ulong m_done;
        /// <summary>
        /// Volatile, so a Cancel on another thread is seen by the worker's next CheckCancelled.
        /// </summary>
        private volatile bool m_cancelled;

        public EncryptedArchive(string path)
        {
            m_path = path;
        }

        public string ArchivePath
        {
            get { return m_path; }
        }

        public IEncryptedArchiveDelegate Delegate
        {
            get { return m_delegate; }
            set { m_delegate = value; }
        }

        /// <summary>Set by Open (or Create); null before.</summary>
        public string PasswordHint
        {
            get { return m_locator == null ? null : m_locator.PasswordHint; }
        }

        public byte[] Preview
        {
            get { return m_locator == null ? null : m_locator.Preview; }
        }

        /// <summary>Set by ReadDirectory (or Create); null before.</summary>
        public List<IEncryptedArchiveItem> Items
        {
            get { return m_items; }
        }

        /// <summary>Sum of the items' sizes, 0 before ReadDirectory.</summary>
        public ulong TotalSize
        {
            // Recomputed on each read by summing Size over all items, folders included with
            // whatever Size they carry.
            get { return m_items == null ? 0 : m_items.Aggregate(0UL, (sum, item) => sum + item.Size); }
        }

        public EncryptedError LastError
        {
            get { return m_error; }
        }

        /// <summary>True when the file starts with the magic cookie and ends with a valid locator.</summary>
        public static bool IsEncryptedArchive(string path)
        {
            // Works on a throwaway instance, so the caller's own instance keeps its state. Any
            // Open failure, including an unreadable file, gives false.
            return new EncryptedArchive(path).Open();
        }

        /// <summary>
        /// Writes the archive from files and folders; a folder is stored with everything under
        /// it, under its own name.
        /// </summary>
        public bool Create(IEnumerable<string> entries, string password, string hint, byte[] preview)
        {
            // Begin clears the previous error and reports the start before the password is
            // checked, so even a missing password ends with an OperationFinished report.
            Begin(StaticResources.kEncryptedArchiveOperationAddition);
            if (string.IsNullOrEmpty(password))
                return End(Fail(StaticResources.ENEncryptedArchiveNoPasswordSpecified, null, null));

            // A new locator with a new random salt on each call, so the same password gives
            // different keys for each archive.
            m_items = new List<IEncryptedArchiveItem>();
            m_locator = new EncryptedArchiveDirectoryLocator();
            m_locator.Version = ArchiveVersion;
            m_locator.Flags = CreateFlags;
            m_locator.Reserved1 = StaticResources.ENHeaderElementDirLocatorR1;
            m_locator.Reserved2 = StaticResources.ENFlagAES256;
            m_locator.Salt = RandomBytes(StaticResources.ENCR_SALT_LENGTH);
            m_locator.PasswordHint = hint;
            m_locator.Preview = preview;
            m_total = m_done = 0;
            IEncryptedArchiveItem current = null;
            bool created = false;
            try
            {
                m_stage = StaticResources.ENEncryptedArchiveFileOpeningFailed;
                foreach (string entry in entries)
                {
                    // Trailing separators are removed, so an entry such as C:\data\ yields the
                    // name data rather than an empty name from Path.GetFileName.
                    string full = Path.GetFullPath(entry).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    // If any entry cannot be collected, Create stops before the archive file is
                    // opened, so no partial archive is written; the error code is the file-opening
                    // one set above.
                    if (!AddItem(full, Path.GetFileName(full)))
                        return End(Fail(m_stage, null, null));
                }
                // Runs only after the salt and cipher selector are in the locator, because
                // DeriveKeys reads both.
                DeriveKeys(password);

                m_stage = StaticResources.ENEncryptedArchiveFileCreationFailed;
                // FileMode.Create replaces an existing file at m_path.
                using (var file = new FileStream(m_path, FileMode.Create, FileAccess.Write))
                using (var writer = new BinaryWriter(file))
                {
                    // From here on, a failure deletes the file at m_path.
                    created = true;
                    writer.Write(StaticResources.ENSyretroHeader);
                    foreach (var item in m_items)
                    {
                        current = item;
                        CheckCancelled();
                        // Only regular files get data and compression; folders and any other type
                        // are written as a local header alone.
                        bool regular = (byte)item.Attributes[EncryptedFileAttributes.FileType] == StaticResources.ENHeaderFileTypeRegular;
                        item.Compressed = regular && Has(StaticResources.ENFlagCompressFiles);
                        // The positions of each local header and of its data are kept for the
                        // item's directory record, which is written only after all the data.
                        item.LocalHeaderPosition = (ulong)file.Position;
                        m_stage = StaticResources.ENEncryptedArchiveLocalHeaderCreationFailed;
                        WriteRecord(writer, item, true);
                        // Flushed before WriteData writes to the FileStream directly, bypassing
                        // the writer, so the header bytes come first and the data position taken
                        // next is after them.
                        writer.Flush();
                        item.FileDataPosition = (ulong)file.Position;
                        if (regular)
                            WriteData(file, item);
                        // The stored size is the byte count from the data start to here: IV,
                        // cipher text and padding. For example, 1000 bytes of Deflate output
                        // padded by PKCS7 to 1008 give the IV length plus 1008; a folder gives 0.
                        item.CompressedSize = (ulong)file.Position - item.FileDataPosition;
                    }
                    current = null;

                    m_operation = StaticResources.kEncryptedArchiveOperationSaving;
                    m_stage = StaticResources.ENEncryptedArchiveDirectoryHeaderCreationFailed;
                    // The directory is built in memory so that it can be encrypted and HMACed as
                    // one block.
                    var directory = new MemoryStream();
                    var dirWriter = new BinaryWriter(directory);
                    dirWriter.Write(StaticResources.ENHeaderDirectory);
                    // The item count follows the marker; ReadDirectory reads exactly this many
                    // records.
                    dirWriter.Write((uint)m_items.Count);
                    foreach (var item in m_items)
                        WriteRecord(dirWriter, item, false);

                    m_stage = StaticResources.ENEncryptedArchiveDirectoryEncryptionFailed;
                    byte[] block = directory.ToArray();
                    if (Has(StaticResources.ENFlagEncryptDirectory))
                    {
                        // The IV is ENCR_SALT_LENGTH bytes and is placed in front of the cipher
                        // text; ReadDirectory takes it back off from there.
                        byte[] iv = RandomBytes(StaticResources.ENCR_SALT_LENGTH);
                        block = iv.Concat(Cipher(iv, true).TransformFinalBlock(block, 0, block.Length)).ToArray();
                    }
                    if (Has(StaticResources.ENFlagHmacDirectory))
                        m_locator.Hmac = new HMACSHA256(m_hmac_key).ComputeHash(block);
                    // Position and size are recorded before the block is written, so the locator
                    // points at the block's first byte.
                    m_locator.DirectoryPosition = (ulong)file.Position;
                    m_locator.DirectorySize = (ulong)block.Length;
                    writer.Write(block);
                    // The locator goes last, because Open finds it by counting back from the end
                    // of the file.
                    writer.Write(m_locator.Save());
                }
                return End(true);
            }
            catch (OperationCanceledException)
            {
                Fail(StaticResources.ENEncryptedArchiveErrorOperationCancelled, null, current);
            }
            catch (Exception e)
            {
                Fail(m_stage, e, current);
            }
            // Only a file this call created is deleted; a failure before the file was opened
            // leaves any existing file at m_path untouched.
            if (created)
                File.Delete(m_path);
            return End(false);
        }

        /// <summary>
        /// Reads the locator: the hint and preview, no password needed.
        /// </summary>
        public bool Open()
        {
            m_error = null;
            m_locator = null;
            m_items = null;
            try
            {
                using (var file = new FileStream(m_path, FileMode.Open, FileAccess.Read))
                using (var reader = new BinaryReader(file))
                {
                    // At least 8 bytes are needed: the 4-byte magic at the start and the 4-byte
                    // locator size at the end.
                    if (file.Length < 8 || reader.ReadUInt32() != StaticResources.ENSyretroHeader)
                        return Fail(StaticResources.ENEncryptedArchiveMagicCheckFailed, null, null);

                    file.Seek(-4, SeekOrigin.End);
                    uint size = reader.ReadUInt32();
                    // The size counts the whole locator, including its own trailing 4 bytes, and
                    // must not reach back into the magic. For example, a 100-byte file accepts
                    // sizes from 8 to 96, so the seek below stays inside the file.
                    if (size < 8 || size > file.Length - 4)
                        return Fail(StaticResources.ENEncryptedArchiveInvalidDirectoryLocatorSize, null, null);

                    // Seeking back by the full size lands on the locator's first byte, and the
                    // read takes the locator together with its size field.
                    file.Seek(-size, SeekOrigin.End);
                    var locator = new EncryptedArchiveDirectoryLocator();
                    if (!locator.Load(reader.ReadBytes((int)size)))
                        return Fail(StaticResources.ENEncryptedArchiveInvalidDirectoryLocator, null, null);
                    if (locator.Version != ArchiveVersion)
                        return Fail(StaticResources.ENEncryptedArchiveUnsupportedVersion, null, null);
                    // The selector must lie between the AES-128 and AES-256 values, because
                    // DeriveKeys turns its distance from AES-128 into the key length.
                    if (locator.Reserved2 < StaticResources.ENFlagAES128 || locator.Reserved2 > StaticResources.ENFlagAES256 || locator.Salt == null)
                        return Fail(StaticResources.ENEncryptedArchiveInvalidEncryptionSettings, null, null);
                    // Set only after every check passes, so a failed Open leaves m_locator null.
                    m_locator = locator;
                    return true;
                }
            }
            catch (Exception e)
            {
                return Fail(StaticResources.ENEncryptedArchiveOpeningFailed, e, null);
            }
        }

        /// <summary>
        /// Checks the password and reads the items (Open is called first if it was not).
        /// A wrong password gives ENEncryptedArchiveInvalidPassword and leaves Items null.
        /// </summary>
        public bool ReadDirectory(string password)
        {
            m_error = null;
            // Open runs only when no locator is loaded; if it fails, it has already filled
            // LastError.
            if (m_locator == null && !Open())
                return false;
            // Cleared before the password check, so every failure below leaves Items null.
            m_items = null;
            if (string.IsNullOrEmpty(password))
            {
                // The delegate is told a password is needed, but the call still fails; the caller
                // has to call again with a password.
                if (m_delegate != null)
                    m_delegate.OperationPasswordNeeded(this);
                return Fail(StaticResources.ENEncryptedArchiveNoPasswordSpecified, null, null);
            }
            try
            {
                m_stage = StaticResources.ENEncryptedArchiveOpeningFailed;
                // Uses the stored salt and selector, so the keys equal the ones Create used only
                // when the password is the same.
                DeriveKeys(password);
                byte[] block;
                using (var file = new FileStream(m_path, FileMode.Open, FileAccess.Read))
                {
                    file.Position = (long)m_locator.DirectoryPosition;
                    block = new BinaryReader(file).ReadBytes((int)m_locator.DirectorySize);
                }

                // A wrong key shows up either as a padding error in the decrypt or as a wrong
                // marker just below; both are reported under this code.
                m_stage = StaticResources.ENEncryptedArchiveInvalidPassword;
                byte[] plain = block;
                if (Has(StaticResources.ENFlagEncryptDirectory))
                {
                    // The first ENCR_SALT_LENGTH bytes are the IV that Create wrote; the rest is
                    // cipher text.
                    int ivLength = (int)StaticResources.ENCR_SALT_LENGTH;
                    plain = Cipher(block.Take(ivLength).ToArray(), false).TransformFinalBlock(block, ivLength, block.Length - ivLength);
                }
                var reader = new BinaryReader(new MemoryStream(plain));
                // The marker check also catches a wrong key whose padding happened to pass.
                uint count = Expect(reader, StaticResources.ENHeaderDirectory).ReadUInt32();

                m_stage = StaticResources.ENEncryptedArchiveErrorDirectoryHMACMismatch;
                // Reached only after decryption and the marker check have passed, so this code is
                // reported only when both of those succeeded.
                if (Has(StaticResources.ENFlagHmacDirectory) && !new HMACSHA256(m_hmac_key).ComputeHash(block).SequenceEqual(m_locator.Hmac))
                    throw new InvalidDataException();

                // Any record that does not match the expected markers fails the whole read, and
                // Items stays null.
                m_stage = StaticResources.ENEncryptedArchiveInvalidDirectoryRecord;
                var items = new List<IEncryptedArchiveItem>();
                for (uint i = 0; i < count; i++)
                    items.Add(ReadRecord(reader));
                // Assigned only after every record has been parsed.
                m_items = items;
                return true;
            }
            catch (Exception e)
            {
                return Fail(m_stage, e, null);
            }
        }

        /// <summary>
        /// Writes every item under outputDirectory, which must exist; needs ReadDirectory first.
        /// An item whose data fails its HMAC is reported to OperationHmacMismatch and skipped,
        /// the others are extracted, and the result is false (ENEncryptedArchiveHMACCheckFailed).
        /// </summary>
        public bool ExtractAll(string outputDirectory)
        {
            Begin(StaticResources.kEncryptedArchiveOperationExtraction);
            if (m_items == null)
                return End(Fail(StaticResources.ENEncryptedArchiveArchiveNotOpened, null, null));
            if (string.IsNullOrEmpty(outputDirectory) || !Directory.Exists(outputDirectory))
                return End(Fail(StaticResources.ENEncryptedArchiveNoOutputDirectory, null, null));

            // The progress total is recomputed from the stored item sizes.
            m_total = TotalSize;
            m_done = 0;
            bool ok = true;
            // Set just before an output file is opened and cleared once it is closed, so a failure
            // deletes only a file left unfinished.
            string partial = null;
            IEncryptedArchiveItem current = null;
            try
            {
                using (var file = new FileStream(m_path, FileMode.Open, FileAccess.Read))
                {
                    foreach (var item in m_items)
                    {
                        current = item;
                        CheckCancelled();
                        // Archive paths use '/' and are mapped to the local separator by Target.
                        string target = Target(outputDirectory, item);
                        byte type = (byte)item.Attributes[EncryptedFileAttributes.FileType];
                        m_stage = StaticResources.ENEncryptedArchiveCannotCreateExtractionFile;
                        if (type == StaticResources.ENHeaderFileTypeDirectory)
                        {
                            // A folder item only creates the folder here; its dates are set after
                            // the loop.
                            Directory.CreateDirectory(target);
                            continue;
                        }
                        m_stage = StaticResources.ENEncryptedArchiveUnknownItemType;
                        // Any type other than folder or regular file aborts the whole extraction
                        // under UnknownItemType.
                        if (type != StaticResources.ENHeaderFileTypeRegular)
                            throw new InvalidDataException();

                        m_stage = StaticResources.ENEncryptedArchiveItemExtractionFailed;
                        // The HMAC is computed over the stored bytes before any output is opened,
                        // so an item that fails the check leaves no file behind.
                        if (Has(StaticResources.ENFlagHmacFiles)
                            && !new HMACSHA256(m_hmac_key).ComputeHash(new RegionStream(file, item)).SequenceEqual(item.Hmac))
                        {
                            ok = false;
                            if (m_delegate != null)
                                m_delegate.OperationHmacMismatch(this, item);
                            // Fail records the error but the loop goes on. ok stays false, so the
                            // final result is false, and LastError holds the last mismatch unless
                            // a later failure replaces it.
                            Fail(StaticResources.ENEncryptedArchiveHMACCheckFailed, null, item);
                            continue;
                        }

                        m_stage = StaticResources.ENEncryptedArchiveCannotCreateExtractionFile;
                        // Makes sure the parent folder exists before the file is created.
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        partial = target;
                        using (var output = new FileStream(target, FileMode.Create, FileAccess.Write))
                        {
                            m_stage = StaticResources.ENEncryptedArchiveDecryptionFailed;
                            // A new RegionStream moves the shared file back to the data start,
                            // undoing the read made by the HMAC pass.
                            Stream input = new RegionStream(file, item);
                            if (Has(StaticResources.ENFlagEncryptFiles))
                            {
                                // The IV is the first ENCR_SALT_LENGTH bytes of the region, in the
                                // same place WriteData put it.
                                byte[] iv = new BinaryReader(input).ReadBytes((int)StaticResources.ENCR_SALT_LENGTH);
                                input = new CryptoStream(input, Cipher(iv, false), CryptoStreamMode.Read);
                            }
                            // Decompression wraps the decryption, the reverse of the write order
                            // in WriteData.
                            if (item.Compressed)
                                input = new DeflateStream(input, CompressionMode.Decompress);
                            Copy(input, output, item);
                        }
                        // Cleared once the output is closed, so a later failure does not delete a
                        // finished file.
                        partial = null;
                        // Dates are set only after the stream is closed; writing to the file would
                        // change its last-write time.
                        File.SetCreationTimeUtc(target, (DateTime)item.Attributes[EncryptedFileAttributes.FileCreationDate]);
                        File.SetLastWriteTimeUtc(target, (DateTime)item.Attributes[EncryptedFileAttributes.FileModificationDate]);
                    }
                }
                // Folder dates last: writing their contents changes them.
                foreach (var item in m_items.Where(i => (byte)i.Attributes[EncryptedFileAttributes.FileType] == StaticResources.ENHeaderFileTypeDirectory))
                {
                    Directory.SetCreationTimeUtc(Target(outputDirectory, item), (DateTime)item.Attributes[EncryptedFileAttributes.FileCreationDate]);
                    Directory.SetLastWriteTimeUtc(Target(outputDirectory, item), (DateTime)item.Attributes[EncryptedFileAttributes.FileModificationDate]);
                }
                return End(ok);
            }
            catch (OperationCanceledException)
            {
                Fail(StaticResources.ENEncryptedArchiveErrorOperationCancelled, null, current);
            }
            catch (Exception e)
            {
                Fail(m_stage, e, current);
            }
            if (partial != null)
                File.Delete(partial);
            return End(false);
        }

        public void Cancel()
        {
            // Only sets the flag. The worker stops at its next CheckCancelled, which runs before
            // each item and after each buffer in Copy.
            m_cancelled = true;
        }

        /// <summary>
        /// Adds the item and then, for a folder, everything under it, each parent before its
        /// children. For example, entry C:\data holding sub\a.txt gives data, data/sub and
        /// data/sub/a.txt, in that order.
        /// </summary>
        private bool AddItem(string fsPath, string name)
        {
            var item = new EncryptedArchiveItem();
            // A path that is neither a file nor a folder fails the whole Create.
            if (!(File.Exists(fsPath) || Directory.Exists(fsPath)) || !item.ItemFromPath(fsPath, m_error))
                return false;
            // The item's Path is replaced by its archive name, which is built from the entry's own
            // name joined with '/'.
            item.Path = name;
            m_items.Add(item);
            // m_total grows by each item's Size, which makes it the denominator of the total
            // progress during Create.
            m_total += item.Size;
            if ((byte)item.Attributes[EncryptedFileAttributes.FileType] == StaticResources.ENHeaderFileTypeDirectory)
            {
                foreach (string sub in Directory.GetFileSystemEntries(fsPath))
                {
                    if (!AddItem(sub, name + "/" + Path.GetFileName(sub)))
                        return false;
                }
            }
            return true;
        }

        // Pipeline: file data -> Deflate -> AES-CBC -> HMAC (over IV and cipher text) -> archive.
        private void WriteData(Stream file, IEncryptedArchiveItem item)
        {
            // The stage is switched so that a failure to open the source is reported as a
            // file-opening error, and anything after it as an encryption error.
            m_stage = StaticResources.ENEncryptedArchiveFileOpeningFailed;
            using (var source = new FileStream(item.RealPath, FileMode.Open, FileAccess.Read))
            using (var hmac = new HMACSHA256(m_hmac_key))
            {
                m_stage = StaticResources.ENEncryptedArchiveEncryptionFailed;
                // Every byte that reaches the file passes through this HMAC stream, so the HMAC
                // covers the IV and the cipher text, as the RegionStream check in ExtractAll
                // expects; leaveOpen keeps the archive stream open.
                var mac = new CryptoStream(file, hmac, CryptoStreamMode.Write, true);
                CryptoStream encrypted = mac;
                if (Has(StaticResources.ENFlagEncryptFiles))
                {
                    byte[] iv = RandomBytes(StaticResources.ENCR_SALT_LENGTH);
                    // Written to mac directly, so the IV is stored in the clear but is still
                    // covered by the HMAC.
                    mac.Write(iv, 0, iv.Length);
                    encrypted = new CryptoStream(mac, Cipher(iv, true), CryptoStreamMode.Write, true);
                }
                // Deflate is created with leaveOpen, so disposing it writes its last compressed
                // bytes without closing the cipher stream.
                Stream output = item.Compressed ? new DeflateStream(encrypted, CompressionMode.Compress, true) : (Stream)encrypted;
                Copy(source, output, item);
                // Deflate must be disposed before FlushFinalBlock; after the padding block, its
                // remaining output could no longer be encrypted.
                if (item.Compressed)
                    output.Dispose();
                // A CryptoStream's final block also flushes the CryptoStream it writes to.
                encrypted.FlushFinalBlock();
                // hmac.Hash is read only after the final block has passed through mac, and before
                // the using block disposes hmac.
                item.Hmac = Has(StaticResources.ENFlagHmacFiles) ? hmac.Hash : null;
            }
        }

        /// <summary>
        /// Counts plain bytes in both directions: the source file during Create, and the decrypted,
        /// decompressed stream during ExtractAll. Item progress is 100 × itemDone / Size; for
        /// example, 250 of 1000 bytes gives 25.0.
        /// </summary>
        private void Copy(Stream from, Stream to, IEncryptedArchiveItem item)
        {
            var buffer = new byte[StaticResources.OUTPUT_BLOCK_SIZE];
            ulong itemDone = 0;
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                to.Write(buffer, 0, read);
                itemDone += (ulong)read;
                m_done += (ulong)read;
                if (m_delegate != null)
                {
                    var info = Info(item);
                    // An empty item or an empty total reports 100 instead of dividing by zero.
                    info[StaticResources.kEncryptedArchiveItemProgress] = item.Size == 0 ? 100.0 : 100.0 * itemDone / item.Size;
                    info[StaticResources.kEncryptedArchiveTotalProgress] = m_total == 0 ? 100.0 : 100.0 * m_done / m_total;
                    m_delegate.OperationProgress(this, info);
                }
                // Checked after each buffer, so a Cancel takes effect within one block of data.
                CheckCancelled();
            }
        }

        // A directory record; the local header is its first part (type and flags) only.
        private void WriteRecord(BinaryWriter writer, IEncryptedArchiveItem item, bool local)
        {
            // Field order and markers must match ReadRecord exactly, because ReadRecord checks
            // each marker in this order.
            writer.Write(StaticResources.ENHeaderLocalFile);
            writer.Write(StaticResources.ENHeaderElementFileType);
            writer.Write((byte)item.Attributes[EncryptedFileAttributes.FileType]);
            if (!local)
            {
                byte[] path = Encoding.UTF8.GetBytes(item.Path);
                writer.Write(StaticResources.ENHeaderElementFilePath);
                writer.Write((ushort)path.Length);
                writer.Write(path);
                writer.Write(StaticResources.ENHeaderElementFileSize);
                writer.Write(item.Size);
                writer.Write(StaticResources.ENHeaderElementFileMDat);
                writer.Write(((DateTime)item.Attributes[EncryptedFileAttributes.FileModificationDate]).Ticks);
                writer.Write(StaticResources.ENHeaderElementFileCDat);
                writer.Write(((DateTime)item.Attributes[EncryptedFileAttributes.FileCreationDate]).Ticks);
            }
            writer.Write(StaticResources.ENHeaderElementFileFlags);
            // Only the compression bit is stored, written as four bytes; ReadRecord reads it back
            // with ReadUInt32.
            writer.Write(item.Compressed ? StaticResources.ENFlagCompressFiles : 0);
            if (local)
                return;
            writer.Write(StaticResources.ENHeaderElementFileCSize);
            writer.Write(item.CompressedSize);
            writer.Write(StaticResources.ENHeaderElementFileLocator);
            writer.Write(item.LocalHeaderPosition);
            writer.Write(item.FileDataPosition);
            // The HMAC field is present only when the locator flag is set, and ReadRecord uses the
            // same flag to decide whether to read it.
            if (Has(StaticResources.ENFlagHmacFiles))
            {
                writer.Write(StaticResources.ENHeaderElementFileHMAC);
                // A folder has no data and so no HMAC; a zero-filled field of ENCR_HMAC_LEN bytes
                // keeps the record in the layout ReadRecord reads.
                writer.Write(item.Hmac ?? new byte[StaticResources.ENCR_HMAC_LEN]);
            }
        }

        private IEncryptedArchiveItem ReadRecord(BinaryReader reader)
        {
            var item = new EncryptedArchiveItem();
            // Each Expect checks a 4-byte marker and returns the reader, so the value read next
            // comes right after its marker.
            item.Attributes[EncryptedFileAttributes.FileType] = Expect(Expect(reader, StaticResources.ENHeaderLocalFile), StaticResources.ENHeaderElementFileType).ReadByte();
            item.Path = Encoding.UTF8.GetString(reader.ReadBytes(Expect(reader, StaticResources.ENHeaderElementFilePath).ReadUInt16()));
            item.Size = Expect(reader, StaticResources.ENHeaderElementFileSize).ReadUInt64();
            item.Attributes[EncryptedFileAttributes.FileModificationDate] = new DateTime(Expect(reader, StaticResources.ENHeaderElementFileMDat).ReadInt64(), DateTimeKind.Utc);
            item.Attributes[EncryptedFileAttributes.FileCreationDate] = new DateTime(Expect(reader, StaticResources.ENHeaderElementFileCDat).ReadInt64(), DateTimeKind.Utc);
            item.Compressed = (Expect(reader, StaticResources.ENHeaderElementFileFlags).ReadUInt32() & StaticResources.ENFlagCompressFiles) != 0;
            item.CompressedSize = Expect(reader, StaticResources.ENHeaderElementFileCSize).ReadUInt64();
            item.LocalHeaderPosition = Expect(reader, StaticResources.ENHeaderElementFileLocator).ReadUInt64();
            // The data position follows the local header position with no marker of its own, as
            // WriteRecord writes them.
            item.FileDataPosition = reader.ReadUInt64();
            if (Has(StaticResources.ENFlagHmacFiles))
                item.Hmac = Expect(reader, StaticResources.ENHeaderElementFileHMAC).ReadBytes((int)StaticResources.ENCR_HMAC_LEN);
            return item;
        }

        /// <summary>
        /// A wrong marker throws; the caller's catch turns it into the error code held in m_stage.
        /// </summary>
        private static BinaryReader Expect(BinaryReader reader, uint marker)
        {
            if (reader.ReadUInt32() != marker)
                throw new InvalidDataException();
            return reader;
        }

        private static string Target(string outputDirectory, IEncryptedArchiveItem item)
        {
            // For example, data/sub/a.txt under D:\out becomes D:\out\data\sub\a.txt on Windows.
            return Path.Combine(outputDirectory, item.Path.Replace('/', Path.DirectorySeparatorChar));
        }

        // Cipher key (16, 24 or 32 bytes by the selector) and then HMAC key, from one PBKDF2
        // (Rfc2898DeriveBytes, HMAC-SHA1) stream over the password and the master salt.
        private void DeriveKeys(string password)
        {
            // Both keys come from one PBKDF2 stream, cipher key first. Create and ReadDirectory
            // must therefore read the same lengths in the same order; each step of the selector
            // above AES-128 adds 8 bytes to the cipher key.
            using (var kdf = new Rfc2898DeriveBytes(password, m_locator.Salt, (int)StaticResources.ENCR_PBKDF2_ROUNDS))
            {
                m_key = kdf.GetBytes((int)(StaticResources.ENCR_BASE_KEY_SIZE + (m_locator.Reserved2 - StaticResources.ENFlagAES128) * 8));
                m_hmac_key = kdf.GetBytes((int)StaticResources.ENCR_HMAC_KEY_LEN);
            }
        }

        private ICryptoTransform Cipher(byte[] iv, bool encrypt)
        {
            // A new Aes object for each transform; each transform serves one block or one stream.
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return encrypt ? aes.CreateEncryptor(m_key, iv) : aes.CreateDecryptor(m_key, iv);
        }

        private static byte[] RandomBytes(uint count)
        {
            var bytes = new byte[count];
            using (var random = new RNGCryptoServiceProvider())
                random.GetBytes(bytes);
            return bytes;
        }

        private bool Has(uint flag)
        {
            // Reads m_locator, so it needs Open or Create to have run first.
            return (m_locator.Flags & flag) != 0;
        }

        private void CheckCancelled()
        {
            if (m_cancelled)
                throw new OperationCanceledException();
        }

        private Dictionary<object, object> Info(IEncryptedArchiveItem item)
        {
            var info = new Dictionary<object, object>();
            info[StaticResources.kEncryptedArchiveOperation] = m_operation;
            if (item != null)
                info[StaticResources.kEncryptedArchiveItem] = item;
            return info;
        }

        private void Begin(string operation)
        {
            m_operation = operation;
            m_error = null;
            if (m_delegate != null)
                m_delegate.OperationStarted(this, Info(null));
        }

        private bool End(bool ok)
        {
            if (m_delegate != null)
            {
                var info = Info(null);
                // A failure report carries the error that Fail last stored.
                if (!ok)
                    info[StaticResources.kEncryptedArchiveError] = m_error;
                m_delegate.OperationFinished(this, info);
            }
            return ok;
        }

        private bool Fail(int code, Exception underlying, IEncryptedArchiveItem item)
        {
            // The info goes into the error's UserDictionary, and the delegate gets a copy with the
            // error added, so the error's own dictionary does not contain itself.
            var info = Info(item);
            if (underlying != null)
                info[StaticResources.kEncryptedArchiveUnderlyingError] = underlying;
            m_error = new EncryptedError();
            m_error.Domain = StaticResources.ENEncryptedArchiveErrorDomain;
            m_error.ErrorCode = code;
            m_error.UserDictionary = info;
            if (m_delegate != null)
                m_delegate.OperationError(this, new Dictionary<object, object>(info) { { StaticResources.kEncryptedArchiveError, m_error } });
            // Always false, so callers can return Fail(...) directly.
            return false;
        }

        /// <summary>Reads an item's stored data (FileDataPosition, CompressedSize bytes) only.</summary>
        private class RegionStream : Stream
        {
            private Stream m_stream;
            private ulong m_left;

            public RegionStream(Stream stream, IEncryptedArchiveItem item)
            {
                m_stream = stream;
                // Moves the position of the shared file, so two regions over the same file must
                // not be read interleaved.
                m_stream.Position = (long)item.FileDataPosition;
                m_left = item.CompressedSize;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Each read is capped at the bytes left, so reading ends at the item's end instead
                // of running into the next header; for example, a request for 4096 bytes with 100
                // left reads at most 100.
                int read = m_stream.Read(buffer, offset, (int)Math.Min((ulong)count, m_left));
                m_left -= (ulong)read;
                return read;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
    }
}
