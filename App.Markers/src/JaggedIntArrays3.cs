/*
 * Allocates an array of int[][] entries; each entry stays null until assigned.
 */
namespace App.Markers
{
	internal sealed class JaggedIntArrays3
	{
		internal static int[][][] CreateArray(int length)
		{
			return new int[length][][];
		}
	}
}
