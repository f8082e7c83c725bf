/*
 * Casts an object to MethodInfo; a ConstructorInfo or other type throws InvalidCastException.
 */
using System.Reflection;
namespace App.Markers
{
	internal sealed class MethodInfoCasts
	{
		internal static MethodInfo Cast(object value)
		{
			return (MethodInfo)value;
		}
	}
}
