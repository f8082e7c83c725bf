/*
 * Returns the RuntimeTypeHandle of OpCodes, whose static fields hold the IL opcode values.
 */
using System;
using System.Reflection.Emit;
namespace App.Markers
{
	internal sealed class OpCodesTypeHandles
	{
		internal static RuntimeTypeHandle GetTypeHandle()
		{
			return typeof(OpCodes).TypeHandle;
		}
	}
}
