/*
 * Returns the RuntimeTypeHandle of System.Object, the root of every managed type.
 */
using System;
namespace App.Markers
{
	internal sealed class ObjectTypeHandles
	{
		internal static RuntimeTypeHandle GetTypeHandle()
		{
			return typeof(object).TypeHandle;
		}
	}
}
