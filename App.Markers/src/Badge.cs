/*
 * Declares Badge with a static readonly Default field that is never assigned, so it stays null.
 */
namespace App.Markers
{
	internal sealed class Badge
	{
		internal static readonly Badge Default;
	}
}
