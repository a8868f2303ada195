using UnityEngine;

namespace PelrezaTools.Audio
{
    /// <summary>
    /// Plays one clip with the event's priority.
    /// </summary>
    public class SimpleAudioEvent : AudioEvent
    {
        public AudioClip clip;

        public override void Play(AudioSource source)
        {
            source.clip = clip;
            source.priority = priority;
            source.Play();
        }
    }
}
