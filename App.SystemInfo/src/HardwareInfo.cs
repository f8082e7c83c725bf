/*
 * Produces an identifying string for the machine. Some ProbeCode values map to fixed strings.
 * Every other code falls through to a hardware UUID read through WMI, with a registry
 * board-product value as the backup when WMI yields nothing. All members are static, and no result
 * is cached between calls.
 */
using Microsoft.Win32;
using System;

namespace App.SystemInfo
{
	internal class HardwareInfo
	{
		public HardwareInfo()
		{
		}

		/// <summary>
		/// Listed codes return their constant without touching WMI or the registry. Any other code
		/// runs the full hardware lookup on every call.
		/// </summary>
		internal static string GetOsName(ProbeCode code)
		{
			switch (code) {
			case ProbeCode.Step00:
				return "_b8db497881b757f296854c947d525c58";
			case ProbeCode.Step09:
				return "_b4b518da76e15cdb3f9dbfeb29b9280b";
			case ProbeCode.Step10:
				return "_34e8ded8d8550b9fab0692d184660665";
			case ProbeCode.Step11:
				return "_4f6b57bcdb00d078f702f5b83923096a";
			case ProbeCode.Step12:
				return "_357338e3984351ff531a4357acc3d1a7";
			case ProbeCode.Step13:
				return "_294b818e05c42adf5d998fc70cbc0e07";
			case ProbeCode.Step14:
				return "_d464055003381c9870a99fe5916aaffe";
			case ProbeCode.Step15:
				return "_6d20bdbbc678f09724086f967fe23ac3";
			case ProbeCode.Step16:
				return "_320e87a14bfdd2f3aa30a328aca3667e";
			case ProbeCode.Step17:
				return "_3e0459f5e1a9f97c1f341756af432374";
			default:
				return GetHardwareUuid();
			}
		}


		internal static string GetHardwareUuid()
		{
			string tResult = string.Empty;
			try {
				// Only the first returned object is read, since the break leaves the loop after
				// it. A null UUID value makes ToString throw, and the catch below then turns the
				// result into an empty string.
				using (var mos = new System.Management.ManagementObjectSearcher("_a7ebe8517760c628ef690cfee1d5b663"))
				using (var moc = mos.Get()) {
					foreach (var item in moc) {
						using (System.Management.ManagementObject mo = (System.Management.ManagementObject)item) {
							tResult = mo.Properties["UUID"].Value.ToString();
						}
						break;
					}
				}
				// Two fixed substrings are removed and whitespace is trimmed. A UUID made only of
				// those parts ends up empty and sends control to the registry backup.
				tResult = tResult.Replace("_4a8ab7449dddb8a9632d463b4ac29430", "");
				tResult = tResult.Replace("_a68b07eda05c67ac48a1fb4a10a0623f", "");
				tResult = tResult.Trim();
			} catch {
				tResult = string.Empty;
			}
			if (string.IsNullOrEmpty(tResult) == true) {
				try {
					RegistryKey tRegistryKey = null;
					try {
						bool is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
						// The view follows the OS bitness rather than the process bitness, so a
						// 32-bit process on 64-bit Windows still reads the 64-bit hive.
						tRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
						tRegistryKey = tRegistryKey.OpenSubKey("SYSTEM\\HardwareConfig\\Current", false);
						if (tRegistryKey != null) {
							// A value is read only if its name exists, and is otherwise empty. The
							// second value, cleaned of the same substrings and of the first
							// value's text, becomes the result even when empty.
							string tBIOSVersion = System.Linq.Enumerable.Contains(tRegistryKey.GetValueNames(), "_6771cf1f2ebb5dc95e2555d6af3afa14") == true ? tRegistryKey.GetValue("_6771cf1f2ebb5dc95e2555d6af3afa14").ToString() : string.Empty;
							string tBaseBoardProduct = System.Linq.Enumerable.Contains(tRegistryKey.GetValueNames(), "_08630ab86ffc24e182ac0a0b8c710229") == true ? tRegistryKey.GetValue("_08630ab86ffc24e182ac0a0b8c710229").ToString() : string.Empty;
							if (string.IsNullOrEmpty(tBaseBoardProduct) == false) {
								tBaseBoardProduct = tBaseBoardProduct.Replace("_4a8ab7449dddb8a9632d463b4ac29430", "");
								tBaseBoardProduct = tBaseBoardProduct.Replace("_a68b07eda05c67ac48a1fb4a10a0623f", "");
								if (string.IsNullOrEmpty(tBIOSVersion) == false) {
									tBaseBoardProduct = tBaseBoardProduct.Replace(tBIOSVersion, "");
								}
								tBaseBoardProduct = tBaseBoardProduct.Trim();
							}
							tResult = tBaseBoardProduct;
							tRegistryKey.Close();
						}
					} catch {
						if (tRegistryKey != null) {
							tRegistryKey.Close();
						}
					}
				} catch {
					// This applies only if something escapes the inner handler, and gives the same
					// constant GetOsName returns for Step00.
					tResult = "_b8db497881b757f296854c947d525c58";
				}
			} // end if (string.IsNullOrEmpty(tResult) == true)
			return tResult;
		}
	}
}
