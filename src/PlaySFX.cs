/*
 * Plays an AudioEvent through AudioManager.PlayFX, passing false.
 */
using PelrezaTools.Audio;
using UnityEngine;

public class PlaySFX : MonoBehaviour
  {
	public void Play(AudioEvent aClip) 
	{
		AudioManager.PlayFX (aClip, false);
	}
  }
