/*
 * Character input written each frame by BritetoInputManager while a player possesses it.
 */
using UnityEngine;

namespace Briteto.ContentLibrary.InputModule
{
	public class BritetoInputControllerCharacter : BritetoInputController
	{
		public Vector2 AxisLeft { get; set; }
		public bool ButtonJump { get; set; }
		public bool ButtonPickup { get; set; }
	}
}
