/*
 * Unboxes an OpCode struct; null throws NullReferenceException, other types InvalidCastException.
 */
using System.Reflection.Emit;
namespace App.Markers
{
	internal sealed class OpCodeUnboxing
	{
		internal static OpCode Unbox(object value)
		{
			return (OpCode)value;
		}
	}
}
