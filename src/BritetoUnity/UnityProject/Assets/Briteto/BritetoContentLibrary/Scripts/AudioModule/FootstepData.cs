/*
 * Asset holding surface physics materials and the audio cues for steps, jumps, landing and
 * sliding.
 */
using UnityEngine;
using Briteto.ContentLibrary.Audio;

[CreateAssetMenu(fileName = "New Footstep Data.asset", menuName = "Briteto/Create Footstep Data")]
public class FootstepData : ScriptableObject
{
    public PhysicMaterial[] surfaceTypes;
    public AudioCue lightCue;
    public AudioCue heavyCue;
    public AudioCue jumpStart;
    public AudioCue jumpLand;
    public AudioCue slide;
}
