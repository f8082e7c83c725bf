/*
 * Allocates an object array of the given length with every slot null.
 */
namespace App.Markers
{
	internal sealed class ObjectArrays
	{
		internal static object[] CreateArray(int length)
		{
			return new object[length];
		}
	}
}
