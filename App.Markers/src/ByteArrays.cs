/*
 * Allocates a zero-filled byte array; a negative length throws OverflowException.
 */
namespace App.Markers
{
	internal sealed class ByteArrays
	{
		internal static byte[] CreateArray(int length)
		{
			return new byte[length];
		}
	}
}
