/*
 * Names virtual machine platforms, with None for no platform.
 */
namespace App.SystemInfo
{
	internal enum VirtualMachineKind
	{
		/// <summary>
		/// None is zero, the enum's default value.
		/// </summary>
		None,
		Parallels,
		VirtualBox,
		VMWare,
		MicrosoftVirtualPC,
	}
}
