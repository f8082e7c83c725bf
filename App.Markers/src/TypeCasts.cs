/*
 * Returns the object as a Type, or null when it is not one.
 */
using System;
namespace App.Markers
{
	internal sealed class TypeCasts
	{
		internal static Type AsType(object value)
		{
			return value as Type;
		}
	}
}
