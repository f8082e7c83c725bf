/*
 * Declares Sentinel with a static readonly Instance field that is never assigned, so it stays
 * null.
 */
namespace App.Markers
{
	internal sealed class Sentinel
	{
		internal static readonly Sentinel Instance;
	}
}
