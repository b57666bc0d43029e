/*
 * Asset listing cues in order, each entry pairing a cue with a delay and a playAfterPrevious flag
 * that defaults to true.
 */
using System;
using UnityEngine;

namespace Briteto.ContentLibrary.Audio
{
    [Serializable]
    public class SequenceCue
    {
        public AudioCue cue;
        public float delay;
        public bool playAfterPrevious = true;
    }

    [CreateAssetMenu(fileName = "New Audio Sequence.asset", menuName = "Studio/Create Audio Sequence")]
    public class AudioSequence : AudioEvent
    {
        public SequenceCue[] sequence;
    }
}
