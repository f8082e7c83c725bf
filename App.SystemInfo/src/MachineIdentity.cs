/*
 * Gives each user a lasting machine id, a random GUID created once and then cached for the
 * process. The id is kept in two copies: a file under the user's roaming AppData folder and a
 * binary value under HKCU\SOFTWARE\<architecture>. Each copy holds the id followed by a
 * 32-character lowercase MD5 hex checksum. On load both copies are read and checked, a valid copy
 * repairs a damaged or differing one, and if neither is valid a new GUID is written to both.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;


namespace App.SystemInfo
{
	internal class MachineIdentity
	{
		private const string IdFileName = "SID.info";
		private const string RegistryValueName = "SID";
		/// <summary>
		/// The salt is appended to the id before hashing, in both AppendChecksum and IsValid.
		/// Changing it makes every stored copy fail validation, which leads to a new id.
		/// </summary>
		private const string ChecksumSalt = "CHECKSUM_SALT_PLACEHOLDER";

		public MachineIdentity()
		{
		}

		/// <summary>
		/// The lock makes concurrent first reads of MachineId run the load-or-create path once, so
		/// only one GUID gets stored. It also covers the file and registry access inside.
		/// </summary>
		static object sLock = new object();
		static string sAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
		static string sArchitecture = Assembly.GetExecutingAssembly().GetName().ProcessorArchitecture.ToString();
		static string sMachineId = null;
		public static string MachineId {
			get {
				lock (sLock) {
					if (string.IsNullOrEmpty(sMachineId)) {
						sMachineId = LoadOrCreateMachineId();
					}
					return sMachineId;
				}
			}
		}

		static string GetIdFilePath()
		{
			// The path is AppData\<assembly name>\<processor architecture>\SID.info. A failed
			// directory creation is only traced, and the later file read or write then fails
			// inside its own catch.
			string tDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(sAssemblyName, sArchitecture));
			if (!Directory.Exists(tDirectoryPath)) {
				try {
					Directory.CreateDirectory(tDirectoryPath);
				} catch {
					Trace.WriteLine("CreateMachineIDFileFullPath Exception : ");
				}

			}

			return Path.Combine(tDirectoryPath, IdFileName);
		}

		static string LoadOrCreateMachineId()
		{
			string tResult = string.Empty;
			// Nothing is stored when the file is missing and the registry value is empty, so a
			// fresh id is created and written to both places.
			if (!HasStoredMachineId()) {
				tResult = CreateMachineId();
			} else {
				string resultInUserGuidFile = ReadFromFile();
				string resultInUserGuidRegistry = ReadFromRegistry();

				// Matching copies are trusted only if their checksum holds. When the copies
				// differ, the file copy wins over the registry copy whenever both are valid.
				if (resultInUserGuidFile.Equals(resultInUserGuidRegistry) == true) {
					if (IsValid(resultInUserGuidFile)) {
						return ExtractValue(resultInUserGuidFile);
					} else {
						tResult = CreateMachineId();
					}
				} else {
					if (IsValid(resultInUserGuidFile)) {
						string readResult = ExtractValue(resultInUserGuidFile);
						SaveToRegistry(readResult);
						return readResult;

					} else if (IsValid(resultInUserGuidRegistry)) {
						string readResult = ExtractValue(resultInUserGuidRegistry);
						SaveToFile(readResult);
						return readResult;
					} else {
						tResult = CreateMachineId();
					}
				} // end if (resultInUserGuidFile.Equals(resultInUserGuidRegistry) == true)
			}

			return tResult;
		}

		static string CreateMachineId()
		{
			string machineId = Guid.NewGuid().ToString();
			SaveToFile(machineId);
			SaveToRegistry(machineId);
			return machineId;
		}

		static bool HasStoredMachineId()
		{
			String sPath = GetIdFilePath();

			// ReadFromRegistry may create the registry key as a side effect, even when this
			// returns false.
			if (File.Exists(sPath) == true || string.IsNullOrEmpty(ReadFromRegistry()) == false) {
				return true;
			} else {
				return false;
			}
		}

		static string ReadFromFile()
		{
			string tResultString = string.Empty;
			string tPathString = GetIdFilePath();
			try {
				byte[] tResultBytes = File.ReadAllBytes(tPathString);
				tResultString = UTF8Encoding.UTF8.GetString(tResultBytes);
			} catch {
				Trace.WriteLine("Read File Exception");
			}

			return tResultString;
		}

		static string ReadFromRegistry()
		{
			string tResultString = string.Empty;
			RegistryKey tRegistryKey = null;
			try {
				// The key is opened writable and created if absent, so a plain read leaves an
				// empty key behind.
				tRegistryKey = Registry.CurrentUser.OpenSubKey(Path.Combine("SOFTWARE", sArchitecture), true);
				if (tRegistryKey == null) {
					tRegistryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Path.Combine("SOFTWARE", sArchitecture));
				}
				if (tRegistryKey != null) {
					if (tRegistryKey.GetValueNames().Contains(RegistryValueName) == false) {
						return string.Empty;
					}
					object tObjectValue = tRegistryKey.GetValue(RegistryValueName);
					if (tObjectValue != null) {
						try {
							// Only a binary value decodes. A value of any other kind fails the
							// cast and reads as empty.
							byte[] tStringValueBytes = (byte[])tObjectValue;
							tResultString = UTF8Encoding.UTF8.GetString(tStringValueBytes);
						} catch {
							tResultString = string.Empty;
						}
					}
				}
			} catch {
			} finally {
				if (tRegistryKey != null) {
					tRegistryKey.Close();
				}
			}
			return tResultString;
		}

		/// <summary>
		/// A GUID is 36 characters, so a stored copy is 68. The first 36 are hashed with the salt,
		/// and the MD5's 16 bytes become 32 hex digits to compare with the last 32. Values of 32
		/// characters or fewer cannot hold a checksum and fail.
		/// </summary>
		static bool IsValid(string value)
		{
			if (string.IsNullOrEmpty(value)) {
				return false;
			} else if (value.Length <= 32) {
				return false;
			} else {
				string tValueString = value.Substring(0, value.Length - 32);
				string storedChecksum = value.Substring(value.Length - 32);

				byte[] tKey = UTF8Encoding.UTF8.GetBytes(String.Concat(tValueString, ChecksumSalt));
				System.Security.Cryptography.HashAlgorithm tMD5 = System.Security.Cryptography.MD5.Create();

				byte[] tHashKey = tMD5.ComputeHash(tKey);

				System.Text.StringBuilder tSB = new System.Text.StringBuilder();
				for (int i = 0; i < tHashKey.Length; i += 1) {
					tSB.Append(tHashKey[i].ToString("x2"));
				}

				if (storedChecksum.Equals(tSB.ToString()) == true) {
					return true;
				} else {
					return false;
				}
			}
		}

		/// <summary>
		/// The value must be longer than 32 characters, so this is called only after IsValid has
		/// passed.
		/// </summary>
		static string ExtractValue(string value)
		{
			return value.Substring(0, value.Length - 32);
		}

		static string AppendChecksum(string value)
		{
			byte[] tKey = UTF8Encoding.UTF8.GetBytes(String.Concat(value, ChecksumSalt));
			System.Security.Cryptography.HashAlgorithm tMD5 = System.Security.Cryptography.MD5.Create();
			byte[] tHashKey = tMD5.ComputeHash(tKey);

			System.Text.StringBuilder tSB = new System.Text.StringBuilder();
			for (int i = 0; i < tHashKey.Length; i += 1) {
				tSB.Append(tHashKey[i].ToString("x2"));
			}
			return String.Concat(value, tSB.ToString());
		}

		/// <summary>
		/// Write failures are only traced, so the id may survive in the registry alone, and the
		/// next load then rewrites the file from that copy.
		/// </summary>
		static void SaveToFile(string value)
		{
			try {
				string tValue = AppendChecksum(value);

				string tPathString = GetIdFilePath();
				File.WriteAllBytes(tPathString, UTF8Encoding.UTF8.GetBytes(tValue));
			} catch {
				Trace.WriteLine("Write File Exception");
			}
		}

		/// <summary>
		/// A failed write here is only traced, and a later load can restore this value from a valid
		/// file copy.
		/// </summary>
		static void SaveToRegistry(string value)
		{
			string tValue = AppendChecksum(value);

			RegistryKey tRegistryKey = null;
			try {
				tRegistryKey = Registry.CurrentUser.OpenSubKey(Path.Combine("SOFTWARE", sArchitecture), true);
				if (tRegistryKey == null) {
					tRegistryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Path.Combine("SOFTWARE", sArchitecture));
				}
				if (tRegistryKey != null) {
					tRegistryKey.SetValue(RegistryValueName, UTF8Encoding.UTF8.GetBytes(tValue), RegistryValueKind.Binary);
				}
			} catch {
				Trace.WriteLine("Save RegistryKey Exception");
			} finally {
				if (tRegistryKey != null) {
					tRegistryKey.Close();
				}
			}
		}
	}
}
