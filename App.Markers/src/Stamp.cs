/*
 * Declares Stamp with a static readonly Default field that is never assigned, so it stays null.
 */
namespace App.Markers
{
	internal sealed class Stamp
	{
		internal static readonly Stamp Default;
	}
}
