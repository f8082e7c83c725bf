/*
 * Casts an object to EventHandler<DownloadCanceldEventArgs> from TormeBex.API.Args, throwing
 * InvalidCastException on a mismatched type.
 */
using TormeBex.API.Args;
using System;
namespace App.Markers
{
	internal sealed class DownloadCanceledHandlers
	{
		internal static EventHandler<DownloadCanceldEventArgs> Cast(object value)
		{
			return (EventHandler<DownloadCanceldEventArgs>)value;
		}
	}
}
