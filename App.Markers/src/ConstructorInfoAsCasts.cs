/*
 * Returns the object as ConstructorInfo, or null when it is any other type.
 */
using System.Reflection;
namespace App.Markers
{
	internal sealed class ConstructorInfoAsCasts
	{
		internal static ConstructorInfo AsConstructorInfo(object value)
		{
			return value as ConstructorInfo;
		}
	}
}
