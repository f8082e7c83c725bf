/*
 * Casts an object to EventHandler<DownloadCanceledArgs>; an incompatible non-null object throws
 * InvalidCastException.
 */
using System;
namespace App.Markers
{
	internal sealed class DownloadCanceledArgsHandlerCasts
	{
		internal static EventHandler<DownloadCanceledArgs> Cast(object value)
		{
			return (EventHandler<DownloadCanceledArgs>)value;
		}
	}
}
