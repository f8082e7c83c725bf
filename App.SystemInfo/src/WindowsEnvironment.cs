/*
 * Detects the Windows version, processor architecture and a virtual machine kind, and reads total
 * physical memory, using Win32 calls through P/Invoke and WMI queries. Each detection property
 * probes only while a helper check on its static nullable field fails, and stores the result in
 * that field. WindowsVersion and Architecture return a value read from ResourceReader when their
 * probe leaves the field unset. Architecture reads WindowsVersion first to choose between two
 * native system-info calls. IsModernWindows is derived from VirtualMachine, which takes its input
 * from GetFirstWmiValueSecond. Exceptions thrown inside each probe's try block are swallowed.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace App.SystemInfo
{
    internal class WindowsEnvironment
    {
        /// <summary>
        /// GetVersionEx fills the struct passed by reference and returns false on failure; the
        /// caller must first set VersionInfoSize, which Windows uses to tell which structure
        /// version it received.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        internal static extern bool GetVersionEx(ref OsVersionInfo versionInfo);
		/// <summary>
		/// Fields are marshalled in declaration order, so their order and widths must match the
		/// native extended version-info structure; CsdVersion is an inline buffer of 128 characters
		/// holding the service-pack text.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct OsVersionInfo
		{
			public int VersionInfoSize;
			public int MajorVersion;
			public int MinorVersion;
			public int BuildNumber;
			public int PlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string CsdVersion;
			public Int16 ServicePackMajor;
			public Int16 ServicePackMinor;
			public Int16 SuiteMask;
			public byte ProductType;
			public byte Reserved;
        }

        /// <summary>
        /// Major and minor come from osVersion through helper calls, while the service-pack text
        /// and product type come from the struct filled by GetVersionEx.
        /// </summary>
        public static ProbeCode WindowsVersion
        {
            get
            {
                // A probe path that assigns nothing, or one that throws, leaves cachedVersion as
                // it was, so the check at the end decides between the stored code and the
                // fallback.
                if (!SingletonHolder103.Invoke(ref cachedVersion))
                {
                    try
                    {
                        var osVersion = ProbeHolder041.Invoke();
                        // Setting VersionInfoSize to the marshalled size before the call is
                        // required; if GetVersionEx rejects the struct and returns false, nothing
                        // is cached.
                        var versionInfo = new OsVersionInfo(); versionInfo.VersionInfoSize = Marshal.SizeOf(typeof(OsVersionInfo));
                        if (GetVersionEx(ref versionInfo))
                        {
                            int major = DefaultHolder146.Run(ProbeHolder107.Run(osVersion));
                            int minor = ProbeHolder073.Run(ProbeHolder107.Run(osVersion));
                            string csdVersion;
                            byte productType;
                            // The switch works on an offset from a base read from ResourceReader:
                            // a value equal to the base takes case 0, one above takes case 1, and
                            // any other value matches no case and leaves cachedVersion unset.
                            switch ((int)DefaultHolder077.Run(osVersion) - ResourceReader.ReadInt32(628))
                            {
                                case 0:
                                    // Only the expected major value yields a result in this
                                    // branch; the minor value then picks one of three sub-cases,
                                    // and an unmatched minor also leaves the field unset.
                                    if (major == ResourceReader.ReadInt32(632))
                                    {
                                        csdVersion = versionInfo.CsdVersion;
                                        if (minor == ResourceReader.ReadInt32(636))
                                        {
                                            // Either of two service-pack strings selects one code;
                                            // any other text selects the other.
                                            if (SingletonHolder006.Invoke(csdVersion, StringTable.ReadString(1299)) ||
                                                SingletonHolder006.Invoke(csdVersion, StringTable.ReadString(1302)))
                                                cachedVersion = (ProbeCode)ResourceReader.ReadInt32(648);
                                            else
                                                cachedVersion = (ProbeCode)ResourceReader.ReadInt32(652);
                                        }
                                        else if (minor == ResourceReader.ReadInt32(640))
                                        {
                                            // For this minor value only one service-pack string is
                                            // tested.
                                            if (SingletonHolder006.Invoke(csdVersion, StringTable.ReadString(1305)))
                                                cachedVersion = (ProbeCode)ResourceReader.ReadInt32(656);
                                            else
                                                cachedVersion = (ProbeCode)ResourceReader.ReadInt32(660);
                                        }
                                        else if (minor == ResourceReader.ReadInt32(644))
                                        {
                                            cachedVersion = (ProbeCode)ResourceReader.ReadInt32(664);
                                        }
                                    }
                                    break;
                                case 1:
                                    // Product type is tested below as offsets from values read
                                    // from ResourceReader; offsets 1 and 2 share a result, and any
                                    // other offset assigns nothing.
                                    productType = versionInfo.ProductType;
                                    // Only four consecutive major values, offsets 0 to 3 from the
                                    // base, produce a code; for example a major three above the
                                    // base enters case 3, and a major four above it leaves the
                                    // field unset.
                                    switch (major - ResourceReader.ReadInt32(668))
                                    {
                                        case 0:
                                            cachedVersion = (ProbeCode)ResourceReader.ReadInt32(672);
                                            break;
                                        case 1:
                                            switch (productType - ResourceReader.ReadInt32(676))
                                            {
                                                case 0:
                                                    cachedVersion = (ProbeCode)ResourceReader.ReadInt32(680);
                                                    break;
                                                case 1:
                                                case 2:
                                                    cachedVersion = (ProbeCode)ResourceReader.ReadInt32(684);
                                                    break;
                                            }
                                            break;
                                        case 2:
                                            // Here minor is compared directly with 0, 1 and 2, and
                                            // only minor 2 also depends on the product type.
                                            switch (minor)
                                            {
                                                case 0:
                                                    cachedVersion = (ProbeCode)ResourceReader.ReadInt32(688);
                                                    break;
                                                case 1:
                                                    cachedVersion = (ProbeCode)ResourceReader.ReadInt32(692);
                                                    break;
                                                case 2:
                                                    switch (productType - ResourceReader.ReadInt32(696))
                                                    {
                                                        case 0:
                                                            cachedVersion = (ProbeCode)ResourceReader.ReadInt32(700);
                                                            break;
                                                        case 1:
                                                        case 2:
                                                            cachedVersion = (ProbeCode)ResourceReader.ReadInt32(704);
                                                            break;
                                                    }
                                                    break;
                                            }
                                            break;
                                        case 3:
                                            // Each of the minor values 0 to 2 in this case is
                                            // split by product type, each against its own base
                                            // read from ResourceReader.
                                            switch (minor)
                                            {
                                                case 0:
                                                    switch (productType - ResourceReader.ReadInt32(708))
                                                    {
                                                        case 0:
                                                            cachedVersion = (ProbeCode)ResourceReader.ReadInt32(712);
                                                            break;
                                                        case 1:
                                                        case 2:
                                                            cachedVersion = (ProbeCode)ResourceReader.ReadInt32(716);
                                                            break;
                                                    }
                                                    break;
                                                case 1:
                                                    switch (productType - ResourceReader.ReadInt32(720))
                                                    {
                                                        case 0:
                                                            cachedVersion = (ProbeCode)ResourceReader.ReadInt32(724);
                                                            break;
                                                        case 1:
                                                        case 2:
                                                            cachedVersion = (ProbeCode)ResourceReader.ReadInt32(728);
                                                            break;
                                                    }
                                                    break;
                                                case 2:
                                                    switch (productType - ResourceReader.ReadInt32(732))
                                                    {
                                                        case 0:
                                                            cachedVersion = (ProbeCode)ResourceReader.ReadInt32(736);
                                                            break;
                                                        case 1:
                                                        case 2:
                                                            cachedVersion = (ProbeCode)ResourceReader.ReadInt32(740);
                                                            break;
                                                    }
                                                    break;
                                            }
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                    catch
                    { }
                }
                // This check runs both after a probe and on cached calls; when no code was
                // assigned, the fallback is returned without being stored, so the same check
                // starts a new probe on the next call.
                if (!SingletonHolder103.Invoke(ref cachedVersion))
                    return (ProbeCode)ResourceReader.ReadInt32(744);
                return SingletonHolderSeventeen.Invoke(ref cachedVersion);
            }
        }
        /// <summary>
        /// Shared by all callers; unset until a probe assigns a code.
        /// </summary>
        private static System.Nullable<ProbeCode> cachedVersion;

        /// <summary>
        /// Maps the native processor architecture number to ProcessorArchitecture, caching the
        /// result like WindowsVersion; reading it first evaluates WindowsVersion.
        /// </summary>
        public static ProcessorArchitecture Architecture
        {
            get
            {
                if (!SingletonHolder095.Invoke(ref cachedArchitecture))
                {
                    try
                    {
                        var systemInfo = new NativeMethods.SystemInfo2();
                        // Relies on the numeric order of ProbeCode values: codes at or above the
                        // threshold use GetNativeSystemInfo, which reports the machine's real
                        // architecture even for a 32-bit process on 64-bit Windows, while lower
                        // codes use GetSystemInfo. A fallback code from WindowsVersion goes
                        // through the same comparison.
                        if ((int)WindowsVersion >= ResourceReader.ReadInt32(748))
                            NativeMethods.GetNativeSystemInfo(ref systemInfo);
                        else
                            NativeMethods.GetSystemInfo(ref systemInfo);

                        ushort architecture = systemInfo.ProcessorArchitecture;
                        // One raw value maps to one kind, either of two others maps to a second
                        // kind, and every remaining value maps to a catch-all kind, so any call
                        // that completes assigns the cache.
                        if (architecture == ResourceReader.ReadInt32(752))
                            cachedArchitecture = (ProcessorArchitecture)ResourceReader.ReadInt32(768);
                        else if (architecture == ResourceReader.ReadInt32(756) || architecture == ResourceReader.ReadInt32(760))
                            cachedArchitecture = (ProcessorArchitecture)ResourceReader.ReadInt32(764);
                        else
                            cachedArchitecture = (ProcessorArchitecture)ResourceReader.ReadInt32(772);
                    }
                    catch
                    { }
                }
                // In this probe only an exception skips the assignment, in which case a separate
                // fallback is returned and not stored.
                if (!SingletonHolder095.Invoke(ref cachedArchitecture))
                    return (ProcessorArchitecture)ResourceReader.ReadInt32(776);
                return SingletonHolder111.Invoke(ref cachedArchitecture);
            }
        }
        private static System.Nullable<ProcessorArchitecture> cachedArchitecture;

        /// <summary>
        /// Every path, including the catch block, assigns cachedVirtualMachine. There is therefore no
        /// separate fallback after the probe, unlike the other properties.
        /// </summary>
        public static VirtualMachineKind VirtualMachine
        {
            get
            {
                // The model string is normalised by a helper and then tested against four strings
                // in order; the first test that passes decides, so reordering the tests can change
                // the result when more than one would match.
                if (!ProbeHolder008.Invoke(ref cachedVirtualMachine))
                {
                    try
                    {
                        // Creating or running the WMI search can throw here; the catch below turns
                        // that into its own kind, distinct from the kind used for a null model.
                        string model = WindowsEnvironment.GetFirstWmiValueSecond();
                        if (model != null)
                        {
                            model = ProbeHolder022.Run(model);
                            if (DefaultHolder088.Run(model, StringTable.ReadString(1308)))
                                cachedVirtualMachine = (VirtualMachineKind)ResourceReader.ReadInt32(780);
                            else if (DefaultHolder088.Run(model, StringTable.ReadString(1327)))
                                cachedVirtualMachine = (VirtualMachineKind)ResourceReader.ReadInt32(784);
                            else if (DefaultHolder088.Run(model, StringTable.ReadString(1348)))
                                cachedVirtualMachine = (VirtualMachineKind)ResourceReader.ReadInt32(788);
                            else if (DefaultHolder088.Run(model, StringTable.ReadString(1361)))
                                cachedVirtualMachine = (VirtualMachineKind)ResourceReader.ReadInt32(792);
                            else
                                cachedVirtualMachine = (VirtualMachineKind)ResourceReader.ReadInt32(796);
                        }
                        else
                            cachedVirtualMachine = (VirtualMachineKind)ResourceReader.ReadInt32(800);
                    }
                    catch
                    {
                        // Storing a kind on failure caches the failure as well, so later reads do
                        // not query WMI again.
                        cachedVirtualMachine = (VirtualMachineKind)ResourceReader.ReadInt32(804);
                    }
                }
                return ProbeHolder018.Invoke(ref cachedVirtualMachine);
            }
        }
        private static System.Nullable<VirtualMachineKind> cachedVirtualMachine;

        /// <summary>
        /// True when the numeric value of VirtualMachine exceeds a threshold, so the result depends
        /// on the order of VirtualMachineKind values; the first read runs the WMI-based probe.
        /// </summary>
        public static bool IsModernWindows
        {
            get
            {
                return (int)VirtualMachine > ResourceReader.ReadInt32(808);
            }
        }

        /// <summary>
        /// Runs the WMI query built from two StringTable strings and returns one property of the
        /// first result object as a string. Returns null when the query yields no objects or
        /// reading fails for every object. Errors in creating or running the search are not caught
        /// here and reach the caller.
        /// </summary>
        public static string GetFirstWmiValue()
        {
            using (ManagementObjectSearcher searcher =
                ProbeHolder031.Invoke(
                    StringTable.ReadString(1392),
                    StringTable.ReadString(1413)
                ))
            using (ManagementObjectCollection results = ProbeHolder019.Run(searcher))
            {
                // An exception while reading or converting the property skips to the next object
                // instead of ending the search.
                foreach (ManagementObject managementObject in results)
                {
                    try
                    {
                        return ProbeHolder064.Run(
                                    DefaultHolder102.Run(
                                        managementObject, StringTable.ReadString(1462)
                                    )
                                );
                    }
                    catch
                    { }
                    finally
                    {
                        // The finally block disposes each object, including the one whose value is
                        // being returned, because it runs after the return value has been
                        // computed.
                        managementObject.Dispose();
                    }
                }
            }

            // Reached when the collection is empty or every object threw.
            return null;
        }

        /// <summary>
        /// Works like GetFirstWmiValue with the same first query string but a different second
        /// string and property name; VirtualMachine uses its result as the model string.
        /// </summary>
        public static string GetFirstWmiValueSecond()
        {
            using (ManagementObjectSearcher searcher =
                ProbeHolder031.Invoke(
                    StringTable.ReadString(1392),
                    StringTable.ReadString(1487)
                ))
            using (ManagementObjectCollection results = ProbeHolder019.Run(searcher))
            {
                foreach (ManagementObject managementObject in results)
                {
                    try
                    {
                        return ProbeHolder064.Run(
                                    DefaultHolder102.Run(
                                        managementObject, StringTable.ReadString(1556)
                                    )
                                );
                    }
                    catch
                    { }
                    finally
                    {
                        managementObject.Dispose();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns total physical memory in bytes from GlobalMemoryStatusEx, or a value read from
        /// ResourceReader when the call fails.
        /// </summary>
        public static UInt64 GetTotalPhysicalMemory()
        {
            var memoryStatus = new NativeMethods.MemoryStatusEx();
            // GlobalMemoryStatusEx requires Length to hold the structure size before the call and
            // fails otherwise.
            memoryStatus.Length = (uint)Marshal.SizeOf(typeof(NativeMethods.MemoryStatusEx));
            if (NativeMethods.GlobalMemoryStatusEx(ref memoryStatus))
                return memoryStatus.TotalPhysical;
            return (ulong)ResourceReader.ReadInt32(812);
        }
    }
}
