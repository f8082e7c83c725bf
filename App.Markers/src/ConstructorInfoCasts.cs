/*
 * Casts an object to ConstructorInfo; other non-null types throw InvalidCastException.
 */
using System.Reflection;
namespace App.Markers
{
	internal sealed class ConstructorInfoCasts
	{
		internal static ConstructorInfo Cast(object value)
		{
			return (ConstructorInfo)value;
		}
	}
}
