using System;

namespace Syretro.Common.Helpers
{
    public static class SystemInfo
    {
        /// <summary>
        /// The Windows version by its NT version number; Unknown off Windows NT. A program without
        /// a compatibility manifest is told 6.2 on Windows 8 and later, so those all read as
        /// WindowsEight. The server editions share the numbers of the client ones and read as them.
        /// </summary>
        public static ReadableOSVersion OsVersion
        {
            get
            {
                var os = Environment.OSVersion;
                if (os.Platform != PlatformID.Win32NT)
                    return ReadableOSVersion.Unknown;

                var version = os.Version;
                if (version.Major == 4)
                    return ReadableOSVersion.WindowsNT4_0;
                if (version.Major == 5)
                    return version.Minor == 0 ? ReadableOSVersion.Windows2000
                        : version.Minor == 1 ? ReadableOSVersion.WindowsXP
                        : ReadableOSVersion.WindowsServer2003;
                if (version.Major == 6 && version.Minor == 0)
                    return ReadableOSVersion.WindowsVista;
                if (version.Major == 6 && version.Minor == 1)
                    return ReadableOSVersion.WindowsSeven;
                if (version.Major >= 6)
                    return ReadableOSVersion.WindowsEight;

                return ReadableOSVersion.Unknown;
            }
        }
    }
}
