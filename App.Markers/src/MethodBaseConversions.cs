/*
 * Casts an object to MethodBase; other non-null types throw InvalidCastException, and null passes
 * through.
 */
using System.Reflection;
namespace App.Markers
{
	internal sealed class MethodBaseConversions
	{
		internal static MethodBase Cast(object value)
		{
			return (MethodBase)value;
		}
	}
}
