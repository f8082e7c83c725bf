/*
 * Allocates an int array with every element zero; negative lengths throw OverflowException.
 */
namespace App.Markers
{
	internal sealed class IntArrays
	{
		internal static int[] CreateArray(int length)
		{
			return new int[length];
		}
	}
}
