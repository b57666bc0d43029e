/*
 * Declares a screen type that adds no members to its ALVATIAScreen base.
 */
using UnityEngine;

namespace Briteto.VELNETIX
{
	public class ScreenLegal : ALVATIAScreen
	{
	}
}
