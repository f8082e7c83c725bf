/*
 * Returns a byte array's length as nuint; a null array throws NullReferenceException.
 */
using System;
namespace App.Markers
{
	internal sealed class ByteArrayLengths
	{
		internal static nuint GetLength(byte[] value)
		{
			return (nuint)value.Length;
		}
	}
}
