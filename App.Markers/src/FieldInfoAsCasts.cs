/*
 * Returns the object as FieldInfo, or null when it is any other type.
 */
using System.Reflection;
namespace App.Markers
{
	internal sealed class FieldInfoAsCasts
	{
		internal static FieldInfo AsFieldInfo(object value)
		{
			return value as FieldInfo;
		}
	}
}
