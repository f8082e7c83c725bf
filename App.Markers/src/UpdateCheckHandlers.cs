/*
 * Casts an object to EventHandler<UpdateCheckCompletedEventArgs> from TormeBex.API.Args, throwing
 * InvalidCastException on a mismatched type.
 */
using TormeBex.API.Args;
using System;
namespace App.Markers
{
	internal sealed class UpdateCheckHandlers
	{
		internal static EventHandler<UpdateCheckCompletedEventArgs> Cast(object value)
		{
			return (EventHandler<UpdateCheckCompletedEventArgs>)value;
		}
	}
}
