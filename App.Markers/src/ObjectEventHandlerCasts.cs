using System;
namespace App.Markers
{
	internal sealed class ObjectEventHandlerCasts
	{
		/// <summary>
		/// Hard cast to the DownloadCompletedArgs handler; other delegates throw.
		/// </summary>
		internal static EventHandler<DownloadCompletedArgs> Cast(object value)
		{
			return (EventHandler<DownloadCompletedArgs>)value;
		}
	}
}
