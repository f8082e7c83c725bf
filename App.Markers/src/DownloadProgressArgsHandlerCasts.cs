/*
 * Casts an object to EventHandler<DownloadProgressArgs>; an incompatible non-null object throws
 * InvalidCastException.
 */
using System;
namespace App.Markers
{
	internal sealed class DownloadProgressArgsHandlerCasts
	{
		internal static EventHandler<DownloadProgressArgs> Cast(object value)
		{
			return (EventHandler<DownloadProgressArgs>)value;
		}
	}
}
