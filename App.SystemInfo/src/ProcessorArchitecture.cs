/*
 * Names the processor architectures this code can tell apart.
 */
namespace App.SystemInfo
{
	internal enum ProcessorArchitecture
	{
		/// <summary>
		/// Value zero, so it is also the default for unset fields.
		/// </summary>
		Unknown,
		X86,
		X64
	}
}
