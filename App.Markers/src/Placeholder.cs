/*
 * Declares two static readonly Placeholder fields, Default and Instance, both never assigned and
 * so null.
 */
namespace App.Markers
{
	internal sealed class Placeholder
	{
		internal static readonly Placeholder Default;
		internal static readonly Placeholder Instance;
	}
}
