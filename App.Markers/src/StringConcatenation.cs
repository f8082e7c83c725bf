/*
 * Concatenates the ToString results of two objects; a null argument counts as an empty string.
 */
namespace App.Markers
{
	internal sealed class StringConcatenation
	{
		internal static string Concat(object first, object second)
		{
			return string.Concat(first, second);
		}
	}
}
