/*
 * Declares the allegiance an actor can have: Neutral, Friendly or Enemy, with Neutral at zero and
 * therefore the default.
 */
using Rewired;
using Rewired.Integration.UnityUI;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.Compliance;
using Briteto.ContentLibrary.DamageModule;
using Briteto.ContentLibrary.Navigation;
using Briteto.VELNETIX;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Scripting.APIUpdating;
using Vector3 = UnityEngine.Vector3;



namespace Briteto.ContentLibrary
{
	public enum BritetoActorAllegiance
	{
		Neutral,
		Friendly,
		Enemy
	}
}
