/*
 * Casts an object to EventHandler<DownloadCompletedArgs>; an incompatible non-null object throws
 * InvalidCastException.
 */
using System;
namespace App.Markers
{
	internal sealed class DownloadCompletedArgsHandlerCasts
	{
		internal static EventHandler<DownloadCompletedArgs> Cast(object value)
		{
			return (EventHandler<DownloadCompletedArgs>)value;
		}
	}
}
