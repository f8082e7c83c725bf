/*
 * Casts an object to EventHandler<ReleaseNotesDownloadCompletedEventArgs> from TormeBex.API.Args;
 * a mismatched non-null object throws InvalidCastException.
 */
using TormeBex.API.Args;
using System;
namespace App.Markers
{
	internal sealed class ReleaseNotesHandlers
	{
		internal static EventHandler<ReleaseNotesDownloadCompletedEventArgs> Cast(object value)
		{
			return (EventHandler<ReleaseNotesDownloadCompletedEventArgs>)value;
		}
	}
}
