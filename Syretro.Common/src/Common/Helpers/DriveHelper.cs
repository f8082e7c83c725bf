using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Syretro.Common.Helpers
{
    public static class DriveHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int QueryDosDevice(string deviceName, StringBuilder targetPath, int maxLength);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// The path as the service sees it. The service runs in its own session, where the user's
        /// subst drives and mapped network drives do not exist, so a path on a subst drive is
        /// turned into the folder it stands for and a path on a mapped drive into its UNC path
        /// (e.g. Z:\a.txt on \\server\share gives \\server\share\a.txt). Any other path is
        /// returned as it is.
        /// </summary>
        public static string GetRealPath(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':')
                return path;

            var drive = path.Substring(0, 2);
            var rest = path.Substring(2);
            var target = new StringBuilder(1024);

            // A subst drive stands for "\??\C:\folder" or "\??\UNC\server\share\folder".
            if (QueryDosDevice(drive, target, target.Capacity) != 0)
            {
                var device = target.ToString();
                if (device.StartsWith(@"\??\UNC\", StringComparison.OrdinalIgnoreCase))
                    return @"\\" + device.Substring(8).TrimEnd('\\') + rest;
                if (device.StartsWith(@"\??\", StringComparison.Ordinal))
                    return GetRealPath(device.Substring(4).TrimEnd('\\') + rest);
            }

            var length = target.Capacity;
            target.Length = 0;
            if (WNetGetConnection(drive, target, ref length) == 0)
                return target.ToString().TrimEnd('\\') + rest;

            return path;
        }

        /// <summary>
        /// Bytes available to the user on the drive (or, on Unix, the mounted file system) that
        /// holds the path; the path itself need not exist yet.
        /// </summary>
        public static long GetFreeSpace(string path)
        {
            var fullPath = Path.GetFullPath(path);
            var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

            // The drive whose root is the longest whole-folder prefix of the path.
            var drive = DriveInfo.GetDrives()
                .Where(d => IsUnder(fullPath, d.RootDirectory.FullName, comparison))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault();

            if (drive == null)
                throw new DirectoryNotFoundException("No drive holds " + fullPath);

            return drive.AvailableFreeSpace;
        }

        private static bool IsUnder(string path, string root, StringComparison comparison)
        {
            if (!path.StartsWith(root, comparison))
                return false;

            return path.Length == root.Length || root.EndsWith(Path.DirectorySeparatorChar.ToString())
                || path[root.Length] == Path.DirectorySeparatorChar;
        }
    }
}
