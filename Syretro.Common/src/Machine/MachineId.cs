/*
 * Derives a per-machine lowercase hex identifier from two management-instance property values,
 * falling back to a registry value and then a fixed resource string when those are missing. Each
 * value is hashed with MD5 and SHA-1, each pair is combined and rehashed, and the combined text is
 * trimmed and hashed once more. The result is computed on first read and cached in a static field.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Syretro.Machine
{
    using System.Diagnostics;
    class MachineId
    {
        private static string fingerprint;

        public static string Fingerprint
        {
            get
            {
                // No lock guards the cache, so concurrent first reads can each run
                // ComputeFingerprint.
                if (!string.IsNullOrEmpty(fingerprint)) return fingerprint;
                fingerprint = ComputeFingerprint();
                return fingerprint;
            }
        }

        static string ComputeFingerprint()
        {
            ManagementClass managementClass = null;
            ManagementObjectCollection snMOC = null;
            try {
                managementClass = new ManagementClass(StringResources.ReadString(606));
                snMOC = managementClass.GetInstances();
            }
            catch {
                Trace.TraceError(StringResources.ReadString(661));
            }
            // The registry value takes priority: when it is non-empty, the management instances
            // are never enumerated.
            var snResult = ReadRegistryId();
            var mlbResult = "";
            if (snMOC != null && string.IsNullOrEmpty(snResult)) {
                // Only the first instance is read, because both outcomes of the second property
                // read break out of the loop.
                foreach (ManagementObject mo in snMOC) {
                    try {
                        snResult = mo.Properties[StringResources.ReadString(722)].Value.ToString();
                    }
                    catch {
                        Trace.TraceError(StringResources.ReadString(731));
                    }
                    try {
                        mlbResult = mo.Properties[StringResources.ReadString(782)].Value.ToString();
                        break;
                    }
                    catch {
                        Trace.TraceError(StringResources.ReadString(817));
                        break;
                    }
                }
            }
            // When the registry supplied snResult, mlbResult is set to that same registry value,
            // so both hash inputs match; when snResult is still empty, the registry is tried again
            // and mlbResult keeps whatever the loop read.
            if (string.IsNullOrEmpty(snResult)) {
                snResult = ReadRegistryId();
            }
            else if (string.IsNullOrEmpty(mlbResult)) {
                mlbResult = ReadRegistryId();
            }
            if (string.IsNullOrEmpty(snResult)) {
                snResult = StringResources.ReadString(882);
            }

            var md5Alg = MD5.Create();
            var sha1Alg = SHA1.Create();
            var snBytes = Encoding.UTF8.GetBytes(snResult);
            var mlbBytes = Encoding.UTF8.GetBytes(mlbResult);
            var md5Snhash1 = md5Alg.ComputeHash(snBytes);
            var md5mlbhash1 = md5Alg.ComputeHash(mlbBytes);
            var sha1Snhash1 = sha1Alg.ComputeHash(snBytes);
            var sha1mlbhash1 = sha1Alg.ComputeHash(mlbBytes);
            var unionBytes = new List<byte>();
            unionBytes.AddRange(md5Snhash1);
            unionBytes.AddRange(sha1Snhash1);
            var md5Result = md5Alg.ComputeHash(unionBytes.ToArray());
            var snresult = Convert.ToBase64String(md5Result);
            unionBytes.Clear();
            unionBytes.AddRange(md5mlbhash1);
            unionBytes.AddRange(sha1mlbhash1);
            var sha1Result = sha1Alg.ComputeHash(unionBytes.ToArray());
            snresult += Convert.ToBase64String(sha1Result);
            // The 16-byte MD5 encodes to 24 Base64 characters and the 20-byte SHA-1 to 28, so the
            // 52-character string is cut to its first and last 16 characters.
            var finalString = snresult.Substring(0, 16) + snresult.Substring(snresult.Length - 16);
            finalString = finalString.Replace(StringResources.ReadString(955), string.Empty);
            var finalBytes = Encoding.UTF8.GetBytes(finalString);
            var result = md5Alg.ComputeHash(finalBytes);

            // BitConverter writes the 16 digest bytes as uppercase hex pairs with separators; the
            // replace and ToLower run on that text.
            var s = BitConverter.ToString(result).Replace(StringResources.ReadString(603), "").ToLower();
            return s;
        }

        private static string ReadRegistryId()
        {
            RegistryKey localRk = null;
            try {
                localRk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
    (Environment.Is64BitOperatingSystem) ? RegistryView.Registry64 : RegistryView.Registry32);
                localRk = localRk.OpenSubKey(StringResources.ReadString(958), false);
                if (localRk != null) {
                    var v = localRk.GetValue(StringResources.ReadString(1021));
                    if (v != null) {
                        return v.ToString();
                    }
                }
            }
            catch {
                Trace.TraceError(StringResources.ReadString(1044));
                return string.Empty;
            }
            return string.Empty;
        }
    }
}
