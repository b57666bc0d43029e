/*
 * Defines a collider primitive enum and two hit structs: one pairs damage data with the collider
 * struck, and the other carries a victim's response with hashed identifiers, position, damage
 * amount and custom payloads.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Briteto.ContentLibrary.DamageModule
{
	public enum PhysicalColliderPrimitiveType
	{
		Sphere,
		Box,
		Capsule,
	}



	public struct ActorVictimHitData
	{
		public DamageData damageData;

		public Collider colliderHit;
	}


	public struct ActorVictimHitResponse
	{
		public int victimResponseTypeHash;

		public int damageDefinitionNameHash;

		public Vector3 damagePosition;

		public float damageTaken;

		public float customFloatData;

		public int customIntData;

		public BritetoActor actorVictim;

		public UserVictimHitResponseData userData;
	}
}
