/*
 * Allocates a char array with every element zero; negative lengths throw OverflowException.
 */
namespace App.Markers
{
	internal sealed class CharArrays
	{
		internal static char[] CreateArray(int length)
		{
			return new char[length];
		}
	}
}
