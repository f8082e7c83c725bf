/*
 * Returns the object as an Assembly, or null for any other type.
 */
using System.Reflection;
namespace App.Markers
{
	internal sealed class AssemblyCasts
	{
		internal static Assembly AsAssembly(object value)
		{
			return value as Assembly;
		}
	}
}
