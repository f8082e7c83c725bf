/*
 * Serializes a directory locator into a tagged binary record and parses one back. Save writes each
 * value after its element tag, skips HMAC, salt and preview when they are absent or the wrong
 * length, and ends with the record's own total size. Load walks the same layout, checking a
 * running count of unread bytes before each read so a short buffer returns false instead of
 * throwing. Load decides whether HMAC and salt follow from bits in Flags, not from the bytes, so
 * Flags must agree with Hmac and Salt or a saved record will not load back.
 */
using System.IO;
using System.Text;

namespace Syretro.Core
{
    public class EncryptedArchiveDirectoryLocator : IEncryptedArchiveDirectoryLocator
    {
        private ulong m_directory_position;
        private ulong m_directory_size;
        private ulong m_reserved_1;
        private ulong m_reserved_2;
        /// <summary>
        /// Load accepts any version value; nothing here compares it against a supported version.
        /// </summary>
        private uint m_version;
        /// <summary>
        /// Bits in Flags drive Load: the HMAC-directory bit requires the HMAC element, and either
        /// encryption bit requires the master salt element.
        /// </summary>
        private uint m_flags;
        private string m_password_hint;
        private byte[] m_salt;
        private byte[] m_hmac;
        private byte[] m_preview;

        public EncryptedArchiveDirectoryLocator()
        {
        }

        public ulong DirectoryPosition
        {
            get { return m_directory_position; }
            set { m_directory_position = value; }
        }

        public ulong DirectorySize
        {
            get { return m_directory_size; }
            set { m_directory_size = value; }
        }

        public ulong Reserved1
        {
            get { return m_reserved_1; }
            set { m_reserved_1 = value; }
        }

        public ulong Reserved2
        {
            get { return m_reserved_2; }
            set { m_reserved_2 = value; }
        }

        public uint Version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        public uint Flags
        {
            get { return m_flags; }
            set { m_flags = value; }
        }

        public string PasswordHint
        {
            get { return m_password_hint; }
            set { m_password_hint = value; }
        }

        public byte[] Salt
        {
            get { return m_salt; }
            set { m_salt = value; }
        }

        public byte[] Hmac
        {
            get { return m_hmac; }
            set { m_hmac = value; }
        }

        public byte[] Preview
        {
            get { return m_preview; }
            set { m_preview = value; }
        }

        // magic header ENHeaderLocator - UInt32
        //
        // version element ENHeaderElementDirLocatorVer - UInt32
        // version value - UInt32
        // element ENHeaderElementDirLocator - UInt32
        // position - UInt64
        // size - UInt64
        // reserved 1 - UInt64
        // reserved 2 - UInt64
        // element ENHeaderElementDirFlags - UInt32
        // flags - UInt32
        // [element ENHeaderElementDirHMAC - UInt32]
        // [hmac value - ENCR_HMAC_LEN byte array]
        // [element ENHeaderElementMasterSalt - UInt32]
        // [salt value - ENCR_SALT_LENGTH byte array]
        // [element ENHeaderElementArchivePreview - UInt32]
        // [preview length - UInt32]
        // [preview value - byte array]
        // element ENHeaderElementPasswordHint - UInt32
        // hint length - UInt16
        // hint value - UTF-8 byte array
        // element ENHeaderElementDirLocatorSize - UInt32
        // locator size - UInt32

        public byte[] Save()
        {
            using (var memStream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memStream))
                {
                    // Each value follows a UInt32 element tag from StaticResources; BinaryWriter
                    // writes integers little-endian, and Load reads them back in the same order.
                    writer.Write(StaticResources.ENHeaderLocator);

                    writer.Write(StaticResources.ENHeaderElementDirLocatorVer);
                    writer.Write(Version);

                    writer.Write(StaticResources.ENHeaderElementDirLocator);
                    writer.Write(DirectoryPosition);
                    writer.Write(DirectorySize);
                    writer.Write(Reserved1);
                    writer.Write(Reserved2);

                    writer.Write(StaticResources.ENHeaderElementDirFlags);
                    writer.Write(Flags);

                    // dir hmac if any
                    if (Hmac != null && (StaticResources.ENCR_HMAC_LEN == Hmac.Length))
                    {
                        writer.Write(StaticResources.ENHeaderElementDirHMAC);
                        writer.Write(Hmac);
                    }

                    // master salt if any
                    if (Salt != null && (StaticResources.ENCR_SALT_LENGTH == Salt.Length))
                    {
                        writer.Write(StaticResources.ENHeaderElementMasterSalt);
                        writer.Write(Salt);
                    }

                    // The preview carries its own UInt32 byte count because, unlike HMAC and salt,
                    // its size is not fixed.
                    if (Preview != null && Preview.Length > 0)
                    {
                        writer.Write(StaticResources.ENHeaderElementArchivePreview);
                        uint len = (uint)Preview.Length;
                        writer.Write(len);
                        writer.Write(Preview);
                    }

                    // Save replaces a null hint on the object itself, so PasswordHint reads as
                    // empty rather than null afterwards.
                    if (PasswordHint == null)
                        PasswordHint = string.Empty;

                    var hint = Encoding.UTF8.GetBytes(PasswordHint);
                    ushort hint_len;
                    // The length field is a UInt16, so longer UTF-8 bytes are cut: a 70000-byte
                    // hint is saved as its first 65535 bytes.
                    if (hint.Length > ushort.MaxValue)
                    {
                        System.Array.Resize(ref hint, ushort.MaxValue);
                        hint_len = ushort.MaxValue;
                    }
                    else
                    {
                        hint_len = (ushort)hint.Length;
                    }

                    writer.Write(StaticResources.ENHeaderElementPasswordHint);
                    writer.Write(hint_len);
                    writer.Write(hint);

                    writer.Write(StaticResources.ENHeaderElementDirLocatorSize);
                    // The stream now holds everything up to and including the size tag; adding 4
                    // for the UInt32 about to be written gives the final record length, e.g. 120
                    // bytes so far yields 124, equal to the returned array's length.
                    uint out_size = (uint)writer.BaseStream.Length + 4;
                    writer.Write(out_size);

                    // Flush pushes any buffered bytes into memStream before its contents are
                    // copied out.
                    writer.Flush();

                    return memStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns false on any missing or mismatched element, but properties assigned before the
        /// failure keep their new values; a null array throws from the MemoryStream constructor
        /// instead.
        /// </summary>
        public bool Load(byte[] aData)
        {
            using (var memStream = new MemoryStream(aData))
            {
                using (var reader = new BinaryReader(memStream))
                {
                    // dataLeft counts unread bytes and is checked before each read, so the reader
                    // never runs past the end of the array.
                    uint dataLeft = (uint)aData.Length;
                    if (dataLeft < 4 || reader.ReadUInt32() != StaticResources.ENHeaderLocator)
                        return false;
                    dataLeft -= 4;

                    // 8 covers the version tag and its UInt32 value.
                    if (dataLeft < 8 || reader.ReadUInt32() != StaticResources.ENHeaderElementDirLocatorVer)
                        return false;
                    Version = reader.ReadUInt32();
                    dataLeft -= 8;

                    // 36 is the 4-byte tag plus four UInt64 fields of 8 bytes each.
                    if (dataLeft < 36 || reader.ReadUInt32() != StaticResources.ENHeaderElementDirLocator)
                        return false;

                    DirectoryPosition = reader.ReadUInt64();
                    DirectorySize = reader.ReadUInt64();
                    Reserved1 = reader.ReadUInt64();
                    Reserved2 = reader.ReadUInt64();
                    dataLeft -= 36;

                    if (dataLeft < 8 || reader.ReadUInt32() != StaticResources.ENHeaderElementDirFlags)
                        return false;
                    Flags = reader.ReadUInt32();
                    dataLeft -= 8;

                    // optional
                    if ((Flags & StaticResources.ENFlagHmacDirectory) > 0)
                    {
                        if (dataLeft < (4 + StaticResources.ENCR_HMAC_LEN) || reader.ReadUInt32() != StaticResources.ENHeaderElementDirHMAC)
                            return false;

                        Hmac = reader.ReadBytes((int)StaticResources.ENCR_HMAC_LEN);
                        dataLeft -= (4 + StaticResources.ENCR_HMAC_LEN);
                    }

                    // optional
                    if ((Flags & (StaticResources.ENFlagEncryptFiles | StaticResources.ENFlagEncryptDirectory)) > 0)
                    {
                        if (dataLeft < 4 + StaticResources.ENCR_SALT_LENGTH || reader.ReadUInt32() != StaticResources.ENHeaderElementMasterSalt)
                            return false;

                        Salt = reader.ReadBytes((int)StaticResources.ENCR_SALT_LENGTH);
                        dataLeft -= (4 + StaticResources.ENCR_SALT_LENGTH);
                    }

                    // optional
                    // preview length
                    uint el = dataLeft >= 4 ? reader.ReadUInt32() : 0;
                    // 8 covers the preview tag and its length field.
                    if (dataLeft >= 8 && el == StaticResources.ENHeaderElementArchivePreview)
                    {
                        uint preview_length = reader.ReadUInt32();
                        // The sum is taken in 64 bits, so a preview length near uint.MaxValue cannot wrap.
                        if (dataLeft < ((ulong)preview_length + 8))
                            return false;
                        // The check above keeps preview_length within the array length, so the
                        // cast to int stays in range.
                        Preview = reader.ReadBytes((int)preview_length);
                        dataLeft -= (preview_length + 8);

                        // After the preview the following tag is read, and it must be the hint
                        // tag.
                        el = dataLeft >= 4 ? reader.ReadUInt32() : 0;
                    }

                    // password hint length
                    if (dataLeft < 6 || el != StaticResources.ENHeaderElementPasswordHint)
                        return false;

                    // optional
                    ushort hint_length = reader.ReadUInt16();
                    // For example a 3-byte hint needs at least 9 unread bytes, counting its tag
                    // and length.
                    if (dataLeft < (6 + hint_length))
                        return false;

                    if (hint_length > 0)
                    {
                        string hint = Encoding.UTF8.GetString(reader.ReadBytes(hint_length));
                        if (hint == null)
                            return false;
                        PasswordHint = hint;
                    }
                    else
                    {
                        PasswordHint = string.Empty;
                    }
                    dataLeft -= (uint)(6 + hint_length);

                    // The trailing locator size element written by Save is not read; Load returns
                    // once the hint is taken and ignores any bytes after it.
                    return true;
                }
            }
        }
    }
}
