/*
 * Base asset for playable sounds; subclasses define playback on a given AudioSource, and priority
 * defaults to 128 within 0–255.
 */
using UnityEngine;

namespace PelrezaTools.Audio
{
    public abstract class AudioEvent : ScriptableObject
    {
        [Range(0, 255)]
        public int priority = DEFAULT_PRIORITY;

        const int DEFAULT_PRIORITY = 128;

        public abstract void Play(AudioSource source);
    }
}
