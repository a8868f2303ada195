/*
 * Static calls reach a single AudioManager through Inst, which searches the scene the first time
 * and again whenever the cached one has been destroyed and so equals null. Music always loops on
 * one source; effects are played by the given AudioEvent on the other, looping as the caller asks.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace PelrezaTools.Audio
{
    /// <summary>
    /// Plays music and sound effects on its two sources; found in the scene when first used.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        private static AudioManager _inst;
        private static AudioManager Inst
        {
            get
            {
                if (_inst == null)
                    _inst = FindObjectOfType<AudioManager>();
                return _inst;
            }
        }

        [SerializeField]
        private AudioMixer _mixer;
        [SerializeField]
        private AudioSource _musicSource;
        [SerializeField]
        private AudioSource _fxSource;

        public static void PlayMusic(AudioClip aClip)
        {
            Inst._musicSource.clip = aClip;
            Inst._musicSource.loop = true;
            Inst._musicSource.Play();
        }

        public static void PlayFX(AudioEvent aEvent, bool aLoop)
        {
            Inst._fxSource.loop = aLoop;
            aEvent.Play(Inst._fxSource);
        }

        public static AudioMixer GetAudioMixer()
        {
            return Inst._mixer;
        }
    }
}
