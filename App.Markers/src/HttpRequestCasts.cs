/*
 * Casts an object to HttpWebRequest; other request types such as FileWebRequest throw
 * InvalidCastException.
 */
using System.Net;
namespace App.Markers
{
	internal sealed class HttpRequestCasts
	{
		internal static HttpWebRequest Cast(object value)
		{
			return (HttpWebRequest)value;
		}
	}
}
