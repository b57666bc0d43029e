using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 618
namespace Briteto.ContentLibrary.Audio
{
    /// <summary>
    /// Provides the ability for audio cues to be played in response to animation events.
    /// Attach this component to any object needing to play audio cues through it's animator.
    /// </summary>
    public class AnimationAudioCue : BritetoBehaviour
    {
        // Currently playing handles
        private LinkedList<PlayAudioHandle> playingHandlers = new LinkedList<PlayAudioHandle>();

        [System.Obsolete("Please use PlayAudioCue")]
        public void PlayAudioCueString(string cueName)
        {
            // Logs an error naming the object and the cue, and plays nothing.
            Debug.LogErrorFormat(this, "An anim event on '{0}' tried to call PlayAudioCueString({1}).", gameObject.name, cueName);
        }

        /// <summary>
        /// Plays a sound from an animator through the briteto audio manager
        /// </summary>
        public void PlayAudioCue(Object audioEvent)
        {
            // Events that arrive while this component is disabled play nothing.
            if (enabled)
            {
                // The parameter is an Object so animation events can pass an asset; the bool test
                // on audioCue also rejects a destroyed asset.
                if (audioEvent is AudioCue audioCue && audioCue && BritetoAudioManager.Instance)
                {
                    BritetoAudioManager.Instance.PlayAudioCue(audioCue, transform.position, true);
                }
                else if (audioEvent)
                {
                    Debug.LogError($"{audioEvent} is not a valid cue to pass into 'PlayAudioCue'", this);
                }
                else
                {
                    Debug.LogError("No cue assigned to 'PlayAudioCue'", this);
                }
            }
        }


        /// <summary>
        /// Only cues started through PlayAudioEvent are tracked, so cues from PlayAudioCue and all
        /// sequences are not paused or resumed here.
        /// </summary>
        public void SetAnimationAudioCuesPaused(bool pause)
        {
            // Pause or unpause all the animation audio cues
            for (LinkedListNode<PlayAudioHandle> it = playingHandlers.First; it != null; it = it.Next)
            {
                // set the pause status of every single handle
                if (it.Value != null)
                {
                    if (pause)
                    {
                        it.Value.source.Pause();
                    }
                    else
                    {
                        it.Value.source.UnPause();
                    }
                }
            }
        }

        /// <summary>
        /// Plays a sound sequence from an animator through the briteto audio manager
        /// </summary>
        public void PlayAudioSequence(Object audioEvent)
        {
            if (enabled)
            {
                if (audioEvent is AudioSequence audioSequence && audioSequence && BritetoAudioManager.Instance)
                {
                    BritetoAudioManager.Instance.PlayAudioSequence(audioSequence, transform.position);
                }
                else if (audioEvent)
                {
                    Debug.LogWarning($"{audioEvent} is not a valid sequence to pass into 'PlayAudioSequence'", this);
                }
                else
                {
                    Debug.LogWarning("No sequence assigned to 'PlayAudioSequence'", this);
                }
            }
        }

        /// <summary>
        /// Removes the handle once it is released, so later pause calls skip its source.
        /// </summary>
        private void AudioCueReleased(PlayAudioHandle releasedAudioCue)
        {
            playingHandlers.Remove(releasedAudioCue);
        }

        public virtual void PlayAudioEvent(Object audioEvent)
        {
            // Unlike PlayAudioCue, a missing or wrong-typed event is ignored without logging.
            if (enabled)
            {
                if (audioEvent is AudioCue audioCue && audioCue && BritetoAudioManager.Instance)
                {
                    PlayAudioHandle handle = BritetoAudioManager.Instance.PlayAudioCueWithHandle(audioCue, transform.position, true, true);
                    if (handle != null)
                    {
                        // Tracked so SetAnimationAudioCuesPaused can reach it; a null handle is
                        // never added.
                        playingHandlers.AddLast(handle);
                        // player has to release to clean up playing objects, but sometimes audio cues are looping or infinite
                        handle.autoReleasedCallback = AudioCueReleased;
                    }
                }
                else if (audioEvent is AudioSequence audioSequence && audioSequence && BritetoAudioManager.Instance)
                {
                    // Sequences return no handle here and are never tracked.
                    BritetoAudioManager.Instance.PlayAudioSequence(audioSequence, transform.position);
                }
            }
        }
    }
}
#pragma warning restore 618
