/*
 * Casts an object to byte[]; null passes through, other types throw InvalidCastException.
 */
namespace App.Markers
{
	internal sealed class ByteArrayUnboxing
	{
		internal static byte[] Cast(object value)
		{
			return (byte[])value;
		}
	}
}
