/*
 * Decrypts an embedded manifest resource once into a byte buffer, then returns length-prefixed
 * UTF-16 strings read from it at a given byte offset.
 */
namespace Syretro.Machine {
    using System;
    using System.Reflection;
    internal class StringResources {
        static StringResources() {
            if (StringData == null) {
                string resourceName = "RW5jcnlwdG8uQ29tbW9uJA==";
                byte[] nameBytes = System.Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                var assembly = Assembly.GetExecutingAssembly();
                System.IO.Stream resourceStream = assembly.GetManifestResourceStream(resourceName);
                StringData = ResourceDecryptor.Decrypt(97, resourceStream);
            }
        }
        internal static string ReadString(int offset) {
            int length;
            // The length prefix varies in size: high bit clear means one byte (0–127), bits 10
            // mean two bytes holding 14 length bits, and bits 11 mean four bytes holding 30. For
            // example, 0x81 0x02 gives 258 bytes, or 129 characters.
            if ((StringData[offset] & 128) == 0) {
                length = StringData[offset];
                offset++;
            } else if ((StringData[offset] & 64) == 0) {
                length = (StringData[offset] & ~128) << 8;
                length |= StringData[offset + 1];
                offset += 2;
            } else {
                length = (StringData[offset] & ~192) << 24;
                length |= StringData[offset + 1] << 16;
                length |= StringData[offset + 2] << 8;
                length |= StringData[offset + 3];
                offset += 4;
            }
            if (length < 1)
                return string.Empty;
            var result = System.Text.Encoding.Unicode.GetString(StringData, offset, length);
            // Interning makes repeated reads of one offset return the same string instance.
            return string.Intern(result);
        }
        internal static readonly byte[] StringData;
    }
}
