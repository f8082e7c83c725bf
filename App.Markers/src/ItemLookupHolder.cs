/*
 * Static writable field mapping ToggleState keys to XMLItem values, null until some code assigns
 * it.
 */
using TormeBex.RSS;
using System.Collections.Generic;
namespace App.Markers
{
	internal sealed class ItemLookupHolder
	{
		internal static Dictionary<ToggleState, XMLItem> Value;
	}
}
