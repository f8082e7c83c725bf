/*
 * Returns a char array's length as nuint; a null array throws NullReferenceException.
 */
using System;
namespace App.Markers
{
	internal sealed class CharArrayLengths
	{
		internal static nuint GetLength(char[] value)
		{
			return (nuint)value.Length;
		}
	}
}
