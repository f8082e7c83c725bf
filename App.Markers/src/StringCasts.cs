/*
 * Returns the object as a string, or null when it is not one.
 */
namespace App.Markers
{
	internal sealed class StringCasts
	{
		internal static string AsString(object value)
		{
			return value as string;
		}
	}
}
