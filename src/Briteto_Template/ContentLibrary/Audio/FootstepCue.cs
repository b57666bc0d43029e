/*
 * Plays footstep, jump and slide sounds through BritetoAudioManager, choosing the cue set by the
 * physic material assigned as currentGround. Awake builds a lookup from each surface name plus "
 * (Instance)" to its FootstepData, which matches the names Unity gives runtime material instances.
 * GetFootstepData falls back to the default data when there is no lookup, no ground or no match.
 * Light and heavy steps share one timestamp, so neither plays within 0.2 seconds of the last step,
 * while jumps and slides are not throttled.
 */
using System.Collections.Generic;
using Briteto;
using UnityEngine;

namespace Briteto.ContentLibrary.Audio
{
    public class FootstepCue : MonoBehaviour
    {
        float footStepTimer = 0.2f;
        
        [SerializeField]
        FootstepData defaultStepData;
        [SerializeField]
        FootstepData[] footstepMaterials;
        [SerializeField]
        AudioSequence footstepLightExtra;
        [SerializeField]
        AudioSequence footstepExtra;
        
        public PhysicMaterial currentGround;

        float lastFootStep;

        Dictionary<string, FootstepData> stepData;

        void Awake()
        {
            if(footstepMaterials.Length > 0)
            {
                //useful to speed up detection between physic materials of the same name
                stepData = new Dictionary<string, FootstepData>();
                for(int i = 0; i < footstepMaterials.Length; i++)
                {
                    for(int j = 0; j < footstepMaterials[i].surfaceTypes.Length; j++)
                    {
                        if(footstepMaterials[i].surfaceTypes[j])
                        {
                            // Dictionary.Add throws if two entries list materials with the same
                            // name, so each surface may belong to only one FootstepData.
                            stepData.Add(footstepMaterials[i].surfaceTypes[j].name + " (Instance)", footstepMaterials[i]);
                        }
                    }
                }
            }
            else
            {
                // With no lookup, GetFootstepData always returns the default data.
                stepData = null;
            }
        }

        public void FootstepLight()
        {
            // With the last step at 1.0 seconds, a call at 1.15 is ignored and a call at 1.25
            // plays and records the new time.
            if(lastFootStep + footStepTimer < Time.time)
            {
                FootstepData fs = GetFootstepData(currentGround);
                BritetoAudioManager.Instance.PlayAudioCue(fs.lightCue, transform.position, true);
                BritetoAudioManager.Instance.PlayAudioSequence(footstepLightExtra, transform.position);
                lastFootStep = Time.time;
            }
        }

        public void FootstepHeavy()
        {
            if(lastFootStep + footStepTimer < Time.time)
            {
                FootstepData fs = GetFootstepData(currentGround);
                BritetoAudioManager.Instance.PlayAudioCue(fs.heavyCue, transform.position, true);
                BritetoAudioManager.Instance.PlayAudioSequence(footstepExtra, transform.position);
                lastFootStep = Time.time;
            }
        }

        public void JumpStart()
        {
            FootstepData fs = GetFootstepData(currentGround);
            BritetoAudioManager.Instance.PlayAudioCue(fs.jumpStart, transform.position, true);
        }

        public void FootstepJump()
        {
            FootstepData fs = GetFootstepData(currentGround);
            BritetoAudioManager.Instance.PlayAudioCue(fs.jumpLand, transform.position, true);
        }

        public void Slide()
        {
            FootstepData fs = GetFootstepData(currentGround);
            BritetoAudioManager.Instance.PlayAudioCue(fs.slide, transform.position, true);
        }

        FootstepData GetFootstepData(PhysicMaterial material)
        {
            if(stepData == null || material == null)
            {
                return defaultStepData;
            }
            else
            {
                // A material whose name lacks the " (Instance)" suffix finds no key here and takes
                // the default path.
                if(stepData.ContainsKey(material.name))
                {
                    return stepData[material.name];
                }
                else if(defaultStepData)
                {
                    return defaultStepData;
                }

                // Reached only when a lookup exists, the ground has no entry and no default is
                // assigned; callers then get null.
                Debug.LogError("No default footstep data!");
                return null;
            }
        }
    }
}
