/*
 * Declares Mark with a static readonly Instance field that is never assigned, so it stays null.
 */
namespace App.Markers
{
	internal sealed class Mark
	{
		internal static readonly Mark Instance;
	}
}
