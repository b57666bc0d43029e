/*
 * Holds a set of audio clips plus playback settings as a project asset, and hands out clips either
 * in order or at random without repeats. Clips are reached through the virtual soundClips
 * property, so a subclass can supply its own array. Sequential picks advance currentClipIndex and
 * wrap to zero. Random picks draw from a no-repeat range that OnEnable or ResetRange builds from
 * the clip count, and only when there are two or more clips.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

namespace Briteto.ContentLibrary.Audio
{
    [CreateAssetMenu(fileName = "New AudioCue.asset", menuName = "Studio/Create Audio Cue")]
    public class AudioCue : AudioEvent
    {
        public static readonly string INVALID_CUE_NAME = string.Empty;
        
        public AudioGroup groupType;
        public AudioMixerGroup mixerGroup;
        /// <summary>
        /// FormerlySerializedAs lets assets saved under the field name soundClips still load into
        /// _soundClips.
        /// </summary>
        [Space]
        [SerializeField]
        [FormerlySerializedAs("soundClips")]
        protected AudioClip[] _soundClips = new AudioClip [] { };
        
        /// <summary>
        /// Playback settings hidden from the default inspector; the min/max pairs hold ranges, and
        /// their defaults keep volume and pitch at 1.
        /// </summary>
        [HideInInspector]
        public int priority = 128;
        [HideInInspector]
        public float doppler = 0;
        [HideInInspector]
        public float spread = 0;
        [HideInInspector]
        public float minVolume = 1f;
        [HideInInspector]
        public float maxVolume = 1f;
        [HideInInspector]
        public float minPitch = 1f;
        [HideInInspector]
        public float maxPitch = 1f;
        [HideInInspector]
        public float reverbZoneMix = 1f;
        [HideInInspector]
        public float spatialBlend = 1f;
        [HideInInspector]
        public float minDistance = 1f;
        [HideInInspector]
        public float maxDistance = 10;

        [HideInInspector]
        public AudioRolloffMode rolloffMode;
        [HideInInspector]
        public bool loop;

        /// <summary>
        /// Holds the position of the next clip GetNextClip returns, and keeps it between calls.
        /// </summary>
        int currentClipIndex;

        UtilityRandom.RangeNoRepeatAll range;

        public virtual AudioClip[] soundClips
        {
            get
            {
                return _soundClips;
            }

            set { _soundClips = value; }
        }

        public int NumClips
        {
            get
            {
                // A null clip array counts as zero clips, so the random picker returns null
                // instead of indexing it.
                if(soundClips == null)
                {
                    return 0;
                }

                return soundClips.Length;
            }
        }
        
        void OnEnable()
        {
            // ~~ be sure to reset the next-sound index when this loads ~~
            if(currentClipIndex != 0)
            {
                Debug.Log("We need to figure out whatever leak is setting a private variable... [AB]");
                
                currentClipIndex = 0;
            }
            
            // The bool test on this uses Unity's check for a destroyed object; with zero or one
            // clip, range is left unset because GetRandomClipNonRepeating never reads it in those
            // cases.
            if(this && NumClips > 1)
            {
                range = new UtilityRandom.RangeNoRepeatAll(NumClips);
            }
        }

        public void ResetRange()
        {
            // The range is sized from the clip count, so call this after the clip array changes
            // length.
            if(this && NumClips > 1)
            {
                range = new UtilityRandom.RangeNoRepeatAll(NumClips);
            }
        }

        public AudioClip GetRandomClipNonRepeating()
        {
            if(NumClips == 0)
            {
                return null;
            }
            
            if(NumClips == 1)
            {
                return soundClips[0];
            }

            int newIndex = range.NextValue;
            
            return soundClips[newIndex];
        }
        
        public void ShuffleClips()
        {
            soundClips = soundClips.Shuffle();
        }

        public AudioClip GetNextClip()
        {
            // With 3 clips the calls return indices 0, 1 and 2, then the index reaches 3 and
            // resets to 0. An empty array resets to 0, fails the next test and returns null.
            int max = soundClips.Length;
            if(currentClipIndex >= max)
            {
                currentClipIndex = 0;
            }

            if(currentClipIndex < max)
            {
                return soundClips[currentClipIndex++];
            }

            return null;
        }
    }
}
