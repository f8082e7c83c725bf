/*
 * Allocates a Type array of the given length with every slot null.
 */
using System;
namespace App.Markers
{
	internal sealed class TypeArrays
	{
		internal static Type[] CreateArray(int length)
		{
			return new Type[length];
		}
	}
}
