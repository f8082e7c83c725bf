/*
 * Unboxes an int; null throws NullReferenceException and other boxed types throw
 * InvalidCastException.
 */
namespace App.Markers
{
	internal sealed class IntUnboxing
	{
		internal static int Unbox(object value)
		{
			return (int)value;
		}
	}
}
