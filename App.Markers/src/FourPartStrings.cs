/*
 * Joins four strings in the given order; any null part counts as an empty string.
 */
namespace App.Markers
{
	internal sealed class FourPartStrings
	{
		internal static string Concat(string first, string second, string third, string fourth)
		{
			return first + second + third + fourth;
		}
	}
}
