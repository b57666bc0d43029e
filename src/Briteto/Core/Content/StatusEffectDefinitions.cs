/*
 * Defines status effects as designer-edited data and tracks their live instances. A
 * StatusEffectDefinitions asset holds a list of StatusEffectDefinition entries, and each entry
 * must have Initialise called to fill its name and type hashes. A StatusEffect pairs one
 * definition with its own timer, use count and instigator, and copies the duration into the timer
 * when it is initialised. It reports completion from that timer, and CalculateValue on the
 * definition reads the same timer to work out how much value to accumulate.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Briteto.ContentLibrary
{
	[CreateAssetMenu(fileName = "New StatusEffectDefinitions.asset", menuName = "Briteto/Create StatusEffectDefinitions")]
	public class StatusEffectDefinitions : ScriptableObject
	{
		public List<StatusEffectDefinition> StatusEffectDefinitionList { get { return statusEffectDefinitions; } }

		[SerializeField]
		private List<StatusEffectDefinition> statusEffectDefinitions = new List<StatusEffectDefinition>();
	}

	[Serializable]
	public class StatusEffectDefinition
	{
		[Tooltip("Unique name of this StatusEffectDefinition, used as key to look up definition, eg ScorpionPoison, SpiderPoison")]
		[SerializeField]
		private string statusEffectName;

		[Tooltip("The type of effect, eg Poison, Stun, etc.")]
		[SerializeField]
		private string statusEffectTypeName;

		[Tooltip("What do we do when adding a StatusEffect of the same statusEffectName as an existing StatusEffect")]
		[SerializeField]
		private StatusEffectStackMode stackMode;

		[Tooltip("How long does the effect last. < 0 for infinite/untimed, 0 for single frame.")]
		[SerializeField]
		private float duration;

		[Tooltip("If non zero, the number of times the effect can be applied or used before being removed. Content code responsible for incrementing counter on StatusEffect instance and triggering removal")]
		[SerializeField]
		private int useCount;

		[Tooltip("The amount of whatever this is, eg could be a quantity, multiplier, amount per second etc")]
		[SerializeField]
		private float value;

		[Tooltip("How do we calculate the value to be accumulated for the status effect. Default is to just return the assigned value")]
		[SerializeField]
		private StatusEffectValueCalculationMode valueCalculationMode;

		[Tooltip("The key to look up registered delegate if using StatusEffectValueCalculationMode.Delegate")]
		[SerializeField]
		private string valueCalculationDelegateKey;

		[Tooltip("How do we accumulate values of stacking StatusEffectTypes")]
		[SerializeField]
		private StatusEffectAccumulationMode accumulationMode;

		public string StatusEffectName { get { return this.statusEffectName; } }
		public int StatusEffectNameHash { get { return this.statusEffectNameHash; } }
		public string StatusEffectTypeName { get { return this.statusEffectTypeName; } }
		public int StatusEffectTypeHash { get { return this.statusEffectTypeHash; } }
		public float Duration { get { return this.duration; } }
		/// <summary>
		/// A duration of exactly 0 counts as timed, which IsComplete treats as a one-frame effect.
		/// </summary>
		public bool IsTimed { get { return this.duration >= 0f; } }
		public StatusEffectStackMode StackMode { get { return this.stackMode; } }
		public StatusEffectValueCalculationMode ValueCalculationMode { get { return this.valueCalculationMode; } }
		public string ValueCalculationDelegateKey { get { return this.valueCalculationDelegateKey; } }
		public StatusEffectAccumulationMode AccumulationMode { get { return this.accumulationMode; } }
		public float Value { get { return this.value;} }
		public int UseCount { get { return this.useCount; } }

		/// <summary>
		/// Used only in Delegate mode; while it is null, CalculateValue falls back to the fixed
		/// value.
		/// </summary>
		public StatusEffectCalculateValueDelegate calculateValueDelegate;

		/// <summary>
		/// Filled only by Initialise and not marked for serialization, so they read 0 until it
		/// runs.
		/// </summary>
		private int statusEffectNameHash;
		private int statusEffectTypeHash;

		public void Initialise()
		{
			this.statusEffectNameHash = BritetoStatusEffectManager.HashString(this.statusEffectName);
			this.statusEffectTypeHash = BritetoStatusEffectManager.HashString(this.statusEffectTypeName);
		}

		public float CalculateValue(MonoBehaviour owner, StatusEffect statusEffect, float deltaTime)
		{
			switch(this.valueCalculationMode)
			{
				// Modes not listed here fall through to returning the fixed value.
				default:
				case StatusEffectValueCalculationMode.Value:
					return this.value;
					
				case StatusEffectValueCalculationMode.ValuePerSecond:
					// A timer at or above 0 adds nothing, while a negative timer trims the
					// overshoot, eg value 10, deltaTime 0.1 and timer -0.04 give 10 * 0.06 = 0.6.
					// Untimed effects always use the full deltaTime.
					float val = deltaTime + (this.IsTimed ? Mathf.Min(statusEffect.Timer, 0f) : 0f); // limit to how much time remaining on effect
					return this.value * val;

				case StatusEffectValueCalculationMode.Delegate:
					if(calculateValueDelegate != null)
					{
						return calculateValueDelegate(owner, statusEffect, deltaTime);
					}
					// With no delegate assigned, control drops to the final return of the fixed
					// value.
					break;
			}
			return this.value;
		}
	}

	public class StatusEffect
	{
		public StatusEffectDefinition Definition { get { return this.def; } set { this.def = value; } }
		public int StatusEffectNameHash { get { return this.def.StatusEffectNameHash; } }
		public int StatusEffectTypeHash { get { return this.def.StatusEffectTypeHash; } }
		public float Timer { get { return this.timer; } set { this.timer = value; } }
		public int UseCount { get { return this.useCount; } set { this.useCount = value; } }
		public object Instigator { get { return this.instigator; } set { this.instigator = value; } }

		private StatusEffectDefinition def;
		private float timer;
		private int useCount;

		// for debug purposes, keep track of where(which actor) this status effect was instigated
		private object instigator;

		public void Initialise(StatusEffectDefinition newDef, object instigator)
		{
			this.def = newDef;
			// The timer starts at the full duration, so a negative duration gives a negative timer
			// that IsComplete ignores because the effect is untimed.
			this.timer = this.def.Duration;
			this.useCount = 0;
			this.instigator = instigator;
		}

		public virtual bool IsComplete()
		{
			if(this.def.IsTimed) // duration of < 0 is infinite
			{
				// Inside this branch a duration of 0 or less can only be 0, and such an effect is
				// complete only once the timer goes below 0, so it survives while the timer is
				// still exactly 0. Positive durations end as soon as the timer reaches 0.
				if(this.def.Duration <= 0 && this.timer < 0) // special case of 0 duration - applied for 1 frame
				{
					return true;
				}
				else if(this.def.Duration > 0 && this.timer <= 0)
				{
					return true;
				}
			}

			// Untimed effects never complete here, and the use count is not checked.
			return false;
		}
	}
}
