using UnityEngine;

namespace Briteto.ContentLibrary.Audio
{
    /// <summary>
    /// A music cue playing on its own source on a layer, so that layers can be paused and stopped together.
    /// </summary>
    public class LayeredMusicCue
    {
        public AudioCue audioCue;
        public int layer;
        public AudioSource source;
        public bool isPaused;
    }
}
