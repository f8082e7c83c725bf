/*
 * Checks a file against a DSA signature using a public key given as text, and tests whether such
 * key text can be parsed at all. Both public methods of SignatureVerifier strip the same resource
 * strings from the key, decode what remains to bytes and hand them to DsaKeyReader, so both parse
 * a key the same way. DsaKeyReader also supplies TrimLeadingZero, which normalizes each signature
 * component before the components are joined, and BytesEqual, a comparison of length and then of
 * each byte. Exceptions are caught rather than thrown, and the value returned in that case comes
 * from a flag in IntValues.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace App.Markers
{
    internal class SignatureVerifier
    {
        /// <summary>
        /// Works in a fixed order: parse the key, rebuild the signature, create and load the
        /// provider, read the file, hash it, then verify. An exception in any step lands in the
        /// catch, so this method never throws and callers see only the returned flag.
        /// </summary>
        public static bool VerifyFile(string filePath, string signature, string publicKey)
        {
            bool result;
            System.Security.Cryptography.DSACryptoServiceProvider dsa = null;
            try
            {
                string keyHeader = StringResources.Get(1);
                string keyFooter = StringResources.Get(54);
                byte[] signatureData = TextDecoder.Create(signature);
                // Each marker string is replaced with an empty string in turn, header and footer
                // first, then three more. Whatever text is left must decode to the key bytes.
                string keyText = StaticHolder104.Invoke(StaticHolder104.Invoke(publicKey, keyHeader, ""), keyFooter, "");
                keyText = StaticHolder104.Invoke(StaticHolder104.Invoke(StaticHolder104.Invoke(keyText, StringResources.Get(103), ""), StringResources.Get(106), ""), StringResources.Get(109), "");
                byte[] keyData = TextDecoder.Create(keyText);
                System.Security.Cryptography.DSAParameters keyParameters = new DsaKeyReader(keyData).ReadParameters();
                ByteReader signatureReader = new ByteReader(signatureData);
                // This length is read to move past the header before the two sized components.
                int sequenceLength = signatureReader.ReadCheckedVarInt();
                byte[] signatureBytes;
                // The two components are read in order, each passed through TrimLeadingZero, and
                // appended to one list, so the first component always comes before the second in
                // signatureBytes.
                List<byte> signatureList = ByteListFactory.Create(DsaKeyReader.TrimLeadingZero(signatureReader.ReadSizedBytes()));
                StaticHolder30.Invoke(signatureList, DsaKeyReader.TrimLeadingZero(signatureReader.ReadSizedBytes()));
                signatureBytes = LayoutMarker.Invoke(signatureList);
                System.Security.Cryptography.CspParameters cspParameters = CspParametersFactory.Create();
                cspParameters.ProviderType = IntValues.Get(0);
                cspParameters.KeyNumber = IntValues.Get(4);
                cspParameters.KeyContainerName = StringResources.Get(112);
                // The provider is built from these CSP settings, and its persistence flag is set
                // before the parsed public parameters are imported.
                dsa = StaticHolder97.Create(cspParameters);
                KeyPersistence.Invoke(dsa, IntValues.Get(8) != 0);
                IconHolder.Invoke(dsa, keyParameters);
                byte[] fileBytes = ByteArrayHolder.Value;
                // The file is read for exactly the length FileInfo reports at this moment. The
                // finally block disposes the reader even when the read fails.
                System.IO.BinaryReader fileReader = SkinToken.Create(CameraToken.Create(filePath, (System.IO.FileMode)IntValues.Get(12), (System.IO.FileAccess)IntValues.Get(16)));
                try
                {
                    System.IO.FileInfo fileInfo = ImageToken.Create(filePath);
                    fileBytes = ReaderBytes.Invoke(fileReader, (int)StaticHolder122.Invoke(fileInfo));
                }
                finally
                {
                    if (fileReader != null)
                    {
                        EnumeratorDisposer.Invoke(fileReader);
                    }
                }
                // The file bytes pass through one SHA1 instance and its output through a second,
                // so the value checked is a hash of a hash, not of the file directly. Each hasher
                // is released right after use.
                System.Security.Cryptography.SHA1 firstHasher = HashFactory.Create();
                byte[] fileHash = SocketMarker.Invoke(firstHasher, fileBytes);
                HashReleaser.Invoke(firstHasher);
                System.Security.Cryptography.SHA1 secondHasher = HashFactory.Create();
                byte[] digest = SocketMarker.Invoke(secondHasher, fileHash);
                HashReleaser.Invoke(secondHasher);
                System.Security.Cryptography.DSASignatureDeformatter deformatter = StaticHolder126.Create(dsa);
                // The deformatter is told which hash algorithm to assume before it checks the
                // digest against the rebuilt signature.
                StaticHolder45.Invoke(deformatter, StringResources.Get(159));
                bool verified = ChannelMarker.Invoke(deformatter, digest, signatureBytes);
                StaticHolder07.Invoke(dsa);
                result = verified;
            }
            catch
            {
                // A failed import or check releases the provider too.
                if (dsa != null)
                {
                    StaticHolder07.Invoke(dsa);
                }
                result = (IntValues.Get(20) != 0);
            }
            return result;
        }

        /// <summary>
        /// Runs only the key-parsing half of VerifyFile and discards keyParameters. Only whether
        /// parsing throws decides which of the two IntValues flags is returned.
        /// </summary>
        public static bool IsKeyValid(string publicKey)
        {
            bool result;
            try
            {
                string keyHeader = StringResources.Get(1);
                string keyFooter = StringResources.Get(54);
                string keyText = StaticHolder104.Invoke(StaticHolder104.Invoke(publicKey, keyHeader, ""), keyFooter, "");
                keyText = StaticHolder104.Invoke(StaticHolder104.Invoke(StaticHolder104.Invoke(keyText, StringResources.Get(103), ""), StringResources.Get(106), ""), StringResources.Get(109), "");
                byte[] keyData = TextDecoder.Create(keyText);
                System.Security.Cryptography.DSAParameters keyParameters = new DsaKeyReader(keyData).ReadParameters();
                result = (IntValues.Get(24) != 0);
            }
            catch
            {
                result = (IntValues.Get(28) != 0);
            }
            return result;
        }
    }

    /// <summary>
    /// Takes a string argument but keeps nothing from it.
    /// </summary>
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }

    internal partial class DsaKeyReader
    {
        private ByteReader reader;

        internal DsaKeyReader(byte[] keyData)
        {
            reader = new ByteReader(keyData);
        }

        /// <summary>
        /// Returns a new array in both branches, never the input itself. When the byte at the
        /// IntValues index is zero and the array is longer than the threshold, a shorter range is
        /// copied; otherwise the whole array is copied unchanged. A null or empty input fails on
        /// the first index access.
        /// </summary>
        internal static byte[] TrimLeadingZero(byte[] data)
        {
            byte[] trimmed = ByteArrayHolder.Value;
            if (data[IntValues.Get(32)] == 0 && (int)ByteArrayLengths.GetLength(data) > IntValues.Get(36))
            {
                trimmed = ByteArrays.CreateArray((int)ByteArrayLengths.GetLength(data) - IntValues.Get(40));
                RangeCopier.Create(data, IntValues.Get(44), trimmed, IntValues.Get(48), (int)ByteArrayLengths.GetLength(data) - IntValues.Get(52));
            }
            else
            {
                trimmed = ByteArrays.CreateArray((int)ByteArrayLengths.GetLength(data));
                ColorToken.Create(data, trimmed, (int)ByteArrayLengths.GetLength(data));
            }
            return trimmed;
        }

        /// <summary>
        /// Arrays of different lengths return at once. Otherwise the loop stops at the first
        /// differing byte, so its running time depends on where the arrays differ. The result at
        /// each exit is a flag taken from IntValues.
        /// </summary>
        internal static bool BytesEqual(byte[] first, byte[] second)
        {
            if ((int)ByteArrayLengths.GetLength(first) != (int)ByteArrayLengths.GetLength(second))
            {
                return IntValues.Get(56) != 0;
            }
            int index = IntValues.Get(60);
            while (index < (int)ByteArrayLengths.GetLength(first))
            {
                if (first[index] != second[index])
                {
                    return IntValues.Get(64) != 0;
                }
                index += IntValues.Get(68);
            }
            return IntValues.Get(72) != 0;
        }
    }

}
