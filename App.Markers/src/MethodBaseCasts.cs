/*
 * Returns the object as MethodBase, or null when it is any other type.
 */
using System.Reflection;
namespace App.Markers
{
	internal sealed class MethodBaseCasts
	{
		internal static MethodBase AsMethodBase(object value)
		{
			return value as MethodBase;
		}
	}
}
