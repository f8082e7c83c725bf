/*
 * Casts an object to ManagementObject; other non-null types throw InvalidCastException.
 */
using System.Management;
namespace App.Markers
{
	internal sealed class ManagementObjectCasts
	{
		internal static ManagementObject Cast(object value)
		{
			return (ManagementObject)value;
		}
	}
}
