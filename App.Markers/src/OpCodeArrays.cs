/*
 * Allocates an OpCode array; every element holds the default OpCode value.
 */
using System.Reflection.Emit;
namespace App.Markers
{
	internal sealed class OpCodeArrays
	{
		internal static OpCode[] CreateArray(int length)
		{
			return new OpCode[length];
		}
	}
}
