/*
 * Declares Token with a static readonly Default field that is never assigned, so it stays null.
 */
namespace App.Markers
{
	internal sealed class Token
	{
		internal static readonly Token Default;
	}
}
