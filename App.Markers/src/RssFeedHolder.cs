/*
 * A static writable RssFeed field that stays null until some code assigns it.
 */
using TormeBex.RSS;
namespace App.Markers
{
	internal sealed class RssFeedHolder
	{
		internal static RssFeed Value;
	}
}
