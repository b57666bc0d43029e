using UnityEngine;
using Rewired;
using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.Compliance;
using Briteto.VELNETIX;



namespace Briteto.ContentLibrary.InputModule
{
	/// <summary>Defines the players who can be controlled by a controller.
	/// This allows multiple input 'setups' to occur at the same time.</summary>
	public enum PlayerInputControllerType
	{
		/// <summary>Only the primary (first) player is controllable by the controller.</summary>
		PrimaryPlayerOnly,



		/// <summary>Only the pausing (first to press pause) player is controllable by the controller.</summary>
		PausingPlayerOnly,



		/// <summary>All players are controllable via the input by the controller.</summary>
		AllPlayers,



		/// <summary>No players are controllable via the input by the controller.</summary>
		None,



		Ignore,
	}
}
