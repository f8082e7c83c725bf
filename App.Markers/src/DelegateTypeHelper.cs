/*
 * Returns the RuntimeTypeHandle of MulticastDelegate, the base class of every delegate type.
 */
using System;
namespace App.Markers
{
	internal sealed class DelegateTypeHelper
	{
		internal static RuntimeTypeHandle GetTypeHandle()
		{
			return typeof(MulticastDelegate).TypeHandle;
		}
	}
}
