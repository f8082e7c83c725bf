/*
 * Declares Emblem with a static readonly Instance field that is never assigned, so it stays null.
 */
namespace App.Markers
{
	internal sealed class Emblem
	{
		internal static readonly Emblem Instance;
	}
}
