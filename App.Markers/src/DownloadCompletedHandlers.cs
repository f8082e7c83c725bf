/*
 * Casts an object to EventHandler<DownloadCompletedEventArgs> from TormeBex.API.Args, throwing
 * InvalidCastException on a mismatched type.
 */
using TormeBex.API.Args;
using System;
namespace App.Markers
{
	internal sealed class DownloadCompletedHandlers
	{
		internal static EventHandler<DownloadCompletedEventArgs> Cast(object value)
		{
			return (EventHandler<DownloadCompletedEventArgs>)value;
		}
	}
}
