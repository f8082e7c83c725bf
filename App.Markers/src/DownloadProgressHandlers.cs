/*
 * Casts an object to EventHandler<DownloadProgressEventArgs> from TormeBex.API.Args, throwing
 * InvalidCastException on a mismatched type.
 */
using TormeBex.API.Args;
using System;
namespace App.Markers
{
	internal sealed class DownloadProgressHandlers
	{
		internal static EventHandler<DownloadProgressEventArgs> Cast(object value)
		{
			return (EventHandler<DownloadProgressEventArgs>)value;
		}
	}
}
