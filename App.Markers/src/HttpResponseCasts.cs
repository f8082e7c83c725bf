/*
 * Casts an object to HttpWebResponse; other response types throw InvalidCastException rather than
 * returning null.
 */
using System.Net;
namespace App.Markers
{
	internal sealed class HttpResponseCasts
	{
		internal static HttpWebResponse Cast(object value)
		{
			return (HttpWebResponse)value;
		}
	}
}
