/*
 * Sets the caller's bool? variable to null through the ref parameter.
 */
namespace App.Markers
{
	internal sealed class NullableBoolResets
	{
		internal static void Reset(ref bool? value)
		{
			value = default(bool?);
		}
	}
}
