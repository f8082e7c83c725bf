/*
 * Returns the object as IDisposable, or null when it does not implement it.
 */
using System;
namespace App.Markers
{
	internal sealed class DisposableCasts
	{
		internal static IDisposable AsDisposable(object value)
		{
			return value as IDisposable;
		}
	}
}
