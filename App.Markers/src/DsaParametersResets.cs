/*
 * Overwrites the caller's DSAParameters variable with default, so every array field becomes null
 * and Counter zero.
 */
using System.Security.Cryptography;
namespace App.Markers
{
	internal sealed class DsaParametersResets
	{
		internal static void Reset(ref DSAParameters value)
		{
			value = default(DSAParameters);
		}
	}
}
