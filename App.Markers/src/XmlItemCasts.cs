/*
 * Returns the object as an XMLItem, or null for any other type.
 */
using TormeBex.RSS;
namespace App.Markers
{
	internal sealed class XmlItemCasts
	{
		internal static XMLItem AsXmlItem(object value)
		{
			return value as XMLItem;
		}
	}
}
