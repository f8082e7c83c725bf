/*
 * Returns a string array's length as nuint; a null array throws NullReferenceException.
 */
using System;
namespace App.Markers
{
	internal sealed class StringArrayLength
	{
		internal static nuint GetLength(string[] value)
		{
			return (nuint)value.Length;
		}
	}
}
