/*
 * Casts an object to string; null passes through, other types throw InvalidCastException.
 */
namespace App.Markers
{
	internal sealed class StringUnboxing
	{
		internal static string Cast(object value)
		{
			return (string)value;
		}
	}
}
