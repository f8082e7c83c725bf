/*
 * Declares Tag with a static readonly Default field that is never assigned, so it stays null.
 */
namespace App.Markers
{
	internal sealed class Tag
	{
		internal static readonly Tag Default;
	}
}
