/*
 * Declares Signal with a static readonly Instance field that is never assigned, so it stays null.
 */
namespace App.Markers
{
	internal sealed class Signal
	{
		internal static readonly Signal Instance;
	}
}
