/*
 * Declares Flag with a static readonly Instance field that is never assigned, so it stays null.
 */
namespace App.Markers
{
	internal sealed class Flag
	{
		internal static readonly Flag Instance;
	}
}
