/*
 * Signature for computing a status effect's float value from its owner, the effect and a time
 * delta.
 */
using UnityEngine;

namespace Briteto.ContentLibrary
{
	public delegate float StatusEffectCalculateValueDelegate(MonoBehaviour owner, StatusEffect statusEffect, float deltaTime);
}
