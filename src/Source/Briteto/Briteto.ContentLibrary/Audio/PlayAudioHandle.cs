using System;
using UnityEngine;

namespace Briteto.ContentLibrary.Audio
{
    /// <summary>
    /// A cue playing on a pooled source; the coroutine releases the source when the cue ends (if auto released).
    /// </summary>
    public class PlayAudioHandle
    {
        public AudioSource source;
        public AudioCue cue;
        public Coroutine coroutine;
        public Action<PlayAudioHandle> autoReleasedCallback;
    }
}
