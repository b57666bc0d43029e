using System;
using UnityEngine;

namespace Briteto.ContentLibrary
{ 
    /// The main health class, use this when making score containers that can be drained, or whenever you 
    /// need a slow drainig health bar.
    public class BritetoHealth : BritetoBehaviour
    {
        /// <summary>
        /// Current Health of the object
        /// </summary>
        /// <remarks>This should remain private and only Get/Set accessible. Get can be removed it it is not used!</remarks>
        [Header("Health properties")]
        [Tooltip("The current health. If not set will be initialised to healthMax")]
        [SerializeField]
        private float healthCurrent;

        /// <summary>
        /// Maximum health the object can have
        /// </summary>
        [SerializeField]
        private float healthMax;

        public float drainTimeRecipWhenZeroOrLess;

        /// <summary>
        /// The time it takes to deplete entire health, lower values mean faster depletions
        /// </summary>
        [SerializeField]
        private float drainTimeRecip;

        /// <summary>
        /// The rate of depletion for the entire health, this value is subtracted from current health every frame until health is depleted
        /// </summary>
        private float drainRate;

        public virtual float HealthCurrent
        {
            get
            {
                return healthCurrent;
            }
            set
            {
                // Only the upper bound is clamped, so health can go negative. Raising health lifts
                // HealthDraining with it. Lowering health leaves HealthDraining behind to drain.
                healthCurrent = Math.Min(value, HealthMax);

                if (HealthDraining < healthCurrent)
                    HealthDraining = healthCurrent;
            }
        }
        public float HealthMax
        {
            get
            {
                return healthMax;
            }
            set
            {
                healthMax = value;
                // Raising the maximum never raises current or draining health.
                healthCurrent = Math.Min(healthCurrent, healthMax);
                HealthDraining = Mathf.Min(HealthDraining, healthMax);
            }
        }

        public float HealthDraining { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            this.drainRate = 0;
            // A serialized value of 0 counts as unset and starts at the maximum.
            if (HealthCurrent == 0) healthCurrent = HealthMax;
            this.HealthDraining = HealthCurrent;

        }

        protected override void OnDestroy()
        {
            BritetoBehaviourManager.RemoveUpdate(this);
            base.OnDestroy();
        }

        public override void UpdateScript()
        {
            this.UpdateHealthDraining();
        }

        /// <summary>
        /// This function will subtract drainrate every frame until it reaches current health
        /// </summary>
        private void UpdateHealthDraining()
        {
            if (this.drainRate != 0 && this.HealthDraining > HealthCurrent)
            {
                float previousValue = HealthDraining;
                HealthDraining -= this.drainRate * Time.deltaTime;
                // Snaps to current health on overshoot, or on crossing zero from non-negative.
                // With current -10, draining 5 and a step of 8, draining becomes -3 and then snaps
                // to -10, so it never eases through negative values.
                if (HealthDraining < HealthCurrent || (previousValue >= 0 && HealthDraining < 0))
                    HealthDraining = HealthCurrent;
            }
        }

        /// <summary>
        /// Sets the drain rate, this value will be subtracted every frame when draining
        /// </summary>
        /// <param name="damageAmount">Value used to set the drainRate values. 
        /// Drain rate value will be ==
        /// 1.You have no drain rate
        /// 2.Inputted damage amount is larger than existing drain rate
        /// 
        /// Drain rate will ==
        /// 
        /// 1. The value added to set drainReate after division of drainTimeRecip
        /// if drainTimeRecip is == 1, the drainRate value will be 100% of inputted damageAmount 
        /// if drainTimeRecip is  == 0.25, the drainRate value will be 25% of inputted damageAmount
        /// 
        /// BASIC : subtracted value is PERCENTAGE of the damage amount
        /// </param>
        private void SetDrainRate(float damageAmount)
        {
            if (damageAmount != 0.0f && this.drainTimeRecip > 0)
            {
                // We have a special value for drains when hp is zero or less because sometimes we want the hp to get over and take too long!!! 
                if (this.drainTimeRecipWhenZeroOrLess > 0 && HealthCurrent <= 0)
                    this.drainTimeRecip = this.drainTimeRecipWhenZeroOrLess;

                // The drain takes 1/drainTimeRecip seconds. For example, 40 damage with
                // drainTimeRecip 0.25 gives 10 per second, so the drain lasts 4 seconds.
                float drainMulti = damageAmount * this.drainTimeRecip;
                // While a drain is still running, the faster rate is kept, so a smaller hit never
                // slows it. Otherwise the new rate replaces the old one.
                if (this.HealthDraining > HealthCurrent)
                {
                    if (drainMulti > this.drainRate)
                        this.drainRate = drainMulti;
                }
                else
                {
                    this.drainRate = drainMulti;
                }

                // Stays registered after the drain catches up. Only Reset and OnDestroy
                // unregister.
                BritetoBehaviourManager.AddUpdate(this, 1000);
            }
        }

        /// <summary>
        /// Use this for general case healthdrain calculations
        /// </summary>
        /// <param name="damageAmount"></param>
        public void TakeHealth(float damageAmount)
        {
            float prevHealth = HealthCurrent;
            float Health = prevHealth;
            // Hits are ignored once health is at or below zero. Negative damage heals, capped at
            // HealthMax.
            if (damageAmount != 0.0f && prevHealth > 0)
            {
                SetDrainRate(damageAmount);
                Health = Math.Min(prevHealth - damageAmount, HealthMax);
                HealthCurrent = Health;
            }
        }

        /// <summary>
        /// Resets all health bar functions. Sets health and draining health to maxhealth
        /// </summary>
        public void Reset()
        {
            // Through the setter this also lifts HealthDraining to the maximum.
            HealthCurrent = HealthMax;
            drainRate = 0;
            BritetoBehaviourManager.RemoveUpdate(this);
        }
    }
}
