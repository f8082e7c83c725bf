/*
 * Returns a FieldInfo array's length as nuint; a null array throws NullReferenceException.
 */
using System;
using System.Reflection;
namespace App.Markers
{
	internal sealed class FieldInfoArrayLengths
	{
		internal static nuint GetLength(FieldInfo[] value)
		{
			return (nuint)value.Length;
		}
	}
}
