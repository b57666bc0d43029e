/*
 * Exposes one compile-time string constant, so each reference is inlined into callers at build
 * time.
 */
using Rewired;
using UnityEngine;

namespace Briteto.VELNETIX
{
	public static class DataConstants
	{
		public const string UnknownDataLocalisedCode = "datatype_unknown";
	}
}
