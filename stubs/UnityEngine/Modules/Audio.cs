// Stand-in for Unity: audio sources and mixers that keep their values; nothing is heard, playback time follows Time.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public bool bypassEffects;
        public bool bypassListenerEffects;
        public bool bypassReverbZones;
        public int priority = 128;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public float reverbZoneMix = 1f;
        public float dopplerLevel = 1f;
        public float spread;

        [NonSerialized] bool playing, paused;
        [NonSerialized] float position, last;

        // Advances the playback position by the unscaled time passed since the last look; a clip that is not looping ends at its length.
        void Advance()
        {
            float now = Time.unscaledTime;
            if (playing && !paused && clip != null)
            {
                // The absolute pitch is used, so a negative pitch still moves forward; Unity plays
                // the clip backwards at a negative pitch.
                position += (now - last) * Mathf.Abs(pitch);
                float length = clip.length;
                if (position >= length)
                {
                    if (loop && length > 0f) position %= length;
                    else { position = 0f; playing = false; }
                }
            }
            last = now;
        }

        public bool isPlaying { get { Advance(); return playing && !paused && clip != null; } }
        public float time { get { Advance(); return position; } set { Advance(); position = value; } }

        public void Play()
        {
            Advance();
            if (playing) position = 0f;
            playing = true;
            paused = false;
            Advance();
        }

        public void Stop() { playing = paused = false; position = 0f; }
        public void Pause() { Advance(); if (playing) paused = true; }
        public void UnPause() { Advance(); paused = false; }
    }

    public class AudioListener : Behaviour { }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [NonSerialized] Dictionary<string, float> values;
        [NonSerialized] Dictionary<string, AudioMixerSnapshot> snapshots;
        [NonSerialized] internal AudioMixerSnapshot current;

        /// <summary>
        /// Any name is stored and true is returned; Unity returns false when the mixer has no
        /// exposed parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { (values ??= new Dictionary<string, float>())[name] = value; return true; }
        public bool GetFloat(string name, out float value) { value = 0f; return values != null && values.TryGetValue(name, out value); }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            snapshots ??= new Dictionary<string, AudioMixerSnapshot>();
            // A snapshot is created for any unknown name; Unity returns null when the mixer has no
            // snapshot of that name.
            if (!snapshots.TryGetValue(name, out AudioMixerSnapshot s)) snapshots[name] = s = new AudioMixerSnapshot { name = name, audioMixer = this };
            return s;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer;
        /// <summary>
        /// The change is immediate and timeToReach is ignored; Unity blends over the given time.
        /// </summary>
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.current = this; }
    }
}
