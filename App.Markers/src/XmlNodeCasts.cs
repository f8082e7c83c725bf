/*
 * Casts an object to XmlNode; other non-null types throw InvalidCastException, and null passes
 * through.
 */
using System.Xml;
namespace App.Markers
{
	internal sealed class XmlNodeCasts
	{
		internal static XmlNode Cast(object value)
		{
			return (XmlNode)value;
		}
	}
}
