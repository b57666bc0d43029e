/*
 * Empty ScriptableObject base shared by cue and sequence assets.
 */
using UnityEngine;

namespace Briteto.ContentLibrary.Audio
{
    public abstract class AudioEvent : ScriptableObject
    {
    }
}
