/*
 * Returns the object as a byte array, or null when it is not one.
 */
namespace App.Markers
{
	internal sealed class ByteArrayCasts
	{
		internal static byte[] AsByteArray(object value)
		{
			return value as byte[];
		}
	}
}
