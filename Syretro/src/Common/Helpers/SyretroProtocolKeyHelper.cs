/*
 * Reads a stream that starts with a four-byte header and returns its payload as a byte array. Bits
 * of the inverted first header byte decide whether the payload is DES-decrypted, inflated, or
 * both. PackData runs PackWithLoad under one static lock, and PackSuppressEvents retries
 * PackWithLoad without the lock if the host refuses it. GetPublicKeyToken supplies the key when
 * the stream's key field is all zeros. The stream must support Length and Position.
 */
#region Using Directives

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

#endregion

namespace Syretro.Common.Helpers
{
	static class SyretroProtocolKeyHelper
	{
		/// <summary>
		/// Extracts the name from the fullname.
		/// </summary>
		/// <param name="assembly"></param>
		/// <returns></returns>
		static string GetSimpleName(Assembly assembly)
		{
			// Returns the text before the first comma of the full name, so "Asm, Culture=neutral"
			// gives "Asm"; a name without a comma is returned whole.
			string fullname = assembly.FullName;

			int i = fullname.IndexOf(',');

			if (i >= 0)
				fullname = fullname.Substring(0, i);

			return fullname;
		}

		/// <summary>
		/// Returns the strong name token.
		/// </summary>
		/// <param name="assembly"></param>
		/// <returns></returns>
		static byte[] GetPublicKeyToken(Assembly assembly)
		{
			try
			{
				string fullName = assembly.FullName;
				int i = fullName.IndexOf("PublicKeyToken=");

				if (i < 0)
					i = fullName.IndexOf("publickeytoken=");

				if (i < 0) return null;

				// 15 is the length of the "PublicKeyToken=" label, so i now points at the first
				// character of the token value.
				i += 15;

				// A token written as "null" marks an assembly without a strong name, so there is
				// no token to return.
				if (fullName[i] == 'n' || fullName[i] == 'N')
					return null;

				// The token is 16 hex digits, which is 8 bytes and matches the DES key length.
				// Reversing the little-endian bytes of the parsed long restores the written order,
				// so "0123456789abcdef" gives 01 23 45 67 89 AB CD EF.
				string tokenText = fullName.Substring(i, 16);

				long token = long.Parse(tokenText,
					System.Globalization.NumberStyles.HexNumber);

				byte[] ret = BitConverter.GetBytes(token);
				Array.Reverse(ret);

				return ret;
			}
			catch { }

			// Any parsing failure, such as a name too short to hold 16 digits, ends here and
			// yields null.
			return null;
		}

		/// <summary>
		/// Extracts PublicKeyToken from current assembly and uncompresses data with using of this key.
		/// </summary>
		/// <param name="compressedData"></param>
		/// <returns></returns>
		internal static byte[] PackData(Stream compressedData)
		{
			byte[] packedData;

			// Every caller in the process takes this one static lock, so only one stream is
			// unpacked at a time.
			lock (m_PackLock)
			{
				packedData = PackWithLoad(97, compressedData);
			}

			return packedData;
		}

		static readonly object m_PackLock = new object();

		/// <summary>
		/// Unpacks data under the lock and falls back to unpacking it directly
		/// when the host does not allow the lock to be used.
		/// </summary>
		/// <param name="flags"></param>
		/// <param name="compressedData"></param>
		/// <returns></returns>
		internal static byte[] PackSuppressEvents(long flags, Stream compressedData)
		{
			byte[] packedData = null;

			try
			{
				packedData = PackData(compressedData);
			}
			catch (System.Security.HostProtectionException)
			{
				// Runs the same unpack as PackData, but without taking m_PackLock.
				packedData = PackWithLoad(97, compressedData);
			}

			return packedData;
		}

		internal static byte[] PackWithLoad(long flags, Stream compressedData)
		{
			Stream input = compressedData;

			MemoryStream unpacked = null;

			// read the header 
			UInt16 headerBytes = (UInt16)compressedData.ReadByte();

			// the header byte is stored inverted
			headerBytes = (UInt16)~headerBytes;

			// skip the rest of the 4-byte header
			for (int j = 1; j < 4; j++)
				compressedData.ReadByte();

			// Only the first header byte carries flags, and it is stored inverted. A stored 0xF5
			// becomes 0x0A in the low byte, which sets both 0x0002 (decrypt) and 0x0008 (inflate).
			if ((headerBytes & 0x0002) != 0)
			{
				var des = new DESCryptoServiceProvider();

				// 64 bit block size
				byte[] iv = new byte[8];
				// The 8-byte IV follows the header, then the 8-byte key; both are read as plain
				// bytes from the stream.
				compressedData.Read(iv, 0, 8);

				des.IV = iv;

				byte[] key = new byte[8];

				compressedData.Read(key, 0, 8);

				bool allsame = true;

				foreach (byte b in key)
				{
					if (b != 0)
					{
						allsame = false;
						break;
					}
				}

				// If the key field is all zeros, the executing assembly's public key token is used
				// as the key instead.
				if (allsame)
					key = GetPublicKeyToken(Assembly.GetExecutingAssembly());

				des.Key = key;

				const int bufferSize = 4096;
				unpacked = new MemoryStream(bufferSize);

				ICryptoTransform decryptor = des.CreateDecryptor();

				int inputBlockSize = decryptor.InputBlockSize;
				int outputBlockSize = decryptor.OutputBlockSize;

				var outBlock = new byte[outputBlockSize];
				var inBlock = new byte[inputBlockSize];

				long current = compressedData.Position;
				// Whole blocks are decrypted only while more than one block remains, so the last
				// block always goes through TransformFinalBlock, which removes the padding. For
				// example, 40 ciphertext bytes give four TransformBlock calls and then a final
				// call on 8 bytes.
				while (current + inputBlockSize < compressedData.Length)
				{
					compressedData.Read(inBlock, 0, inputBlockSize);
					int actualcount = decryptor.TransformBlock(inBlock, 0, inputBlockSize, outBlock, 0);
					unpacked.Write(outBlock, 0, actualcount);
					current += inputBlockSize;
				}

				compressedData.Read(inBlock, 0, (int)(compressedData.Length - current));

				byte[] finalBlock = decryptor.TransformFinalBlock(inBlock, 0, (int)(compressedData.Length - current));
				unpacked.Write(finalBlock, 0, finalBlock.Length);

				// Later stages read the decrypted copy, rewound to its start.
				input = unpacked;

				input.Position = 0;
			}

			// Inflation reads the decrypted copy when decryption ran; otherwise it reads the
			// source stream right after the header.
			if ((headerBytes & 0x0008) != 0)
			{
				var inflated = new MemoryStream();

				var deflaterStream = new System.IO.Compression.DeflateStream(
					input,
					System.IO.Compression.CompressionMode.Decompress);

				const int bufferSize = 1000;
				var buffer = new byte[bufferSize];
				int n;

				// Reading stops at the first call that returns fewer than 1000 bytes.
				do
				{
					n = deflaterStream.Read(buffer, 0, bufferSize);
					if (n > 0)
					{
						inflated.Write(buffer, 0, n);
					}
				} while (n >= bufferSize);

				unpacked = inflated;
			}

			// unpacked holds the output of whichever stage ran last.
			if (unpacked != null)
			{
				return unpacked.ToArray();
			}

			// With neither bit set, the bytes after the header are returned unchanged.
			byte[] packedData = new byte[compressedData.Length - compressedData.Position];

			compressedData.Read(packedData, 0, packedData.Length);

			return packedData;
		}
	}
}
