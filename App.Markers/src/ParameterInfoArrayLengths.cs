/*
 * Returns a ParameterInfo array's length as nuint; a null array throws NullReferenceException.
 */
using System;
using System.Reflection;
namespace App.Markers
{
	internal sealed class ParameterInfoArrayLengths
	{
		internal static nuint GetLength(ParameterInfo[] value)
		{
			return (nuint)value.Length;
		}
	}
}
