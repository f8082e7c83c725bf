/*
 * Declares Crest with a static readonly Default field that is never assigned, so it stays null.
 */
namespace App.Markers
{
	internal sealed class Crest
	{
		internal static readonly Crest Default;
	}
}
