/*
 * Allocates an array of int[] rows; each row stays null until assigned.
 */
namespace App.Markers
{
	internal sealed class JaggedIntArrays
	{
		internal static int[][] CreateArray(int length)
		{
			return new int[length][];
		}
	}
}
