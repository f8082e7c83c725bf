/*
 * Casts an object to Action<WaitGate>; other non-null types throw InvalidCastException.
 */
using System;
namespace App.Markers
{
	internal sealed class ActionCasts
	{
		internal static Action<WaitGate> Cast(object value)
		{
			return (Action<WaitGate>)value;
		}
	}
}
