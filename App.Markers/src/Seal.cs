/*
 * Declares Seal with a static readonly Default field that is never assigned, so it stays null.
 */
namespace App.Markers
{
	internal sealed class Seal
	{
		internal static readonly Seal Default;
	}
}
