/*
 * Animates a transition shader by driving the material's _Cutoff float from coroutines and
 * swapping _TransitionTex between the in and out textures. StartTransition runs a full cycle:
 * cutoff rises from 0 to 1, the middle callback fires, and then it falls back to 0. FadeIn and
 * FadeOut each run a single direction. Starting any of these stops the running coroutine, so that
 * coroutine's pending callbacks never fire.
 */
using UnityEngine;
using System.Collections; using System;
 
public class FadeOutTransition : MonoBehaviour
{
	[SerializeField]
    private Material _material;
	[SerializeField]
	private Texture2D _texIn, _texOut;

    private Coroutine _transition;

    public void StartTransition(float aTime, Action aCallback = null, Action aEndCallback = null)
    {
		if(_transition != null) 
			StopCoroutine (_transition);
		
        _transition = StartCoroutine(Transition(aTime, aCallback,aEndCallback));
    }

    private IEnumerator Transition(float aTime, Action aCallback, Action aEndCallback)
    {
        float tTime = 0;
        // Each half gets half the total, so aTime 2 gives one second rising and one second
        // falling.
        float tHalfTime = aTime * .5f;

		SetTexture(_texIn);

        while (tTime < tHalfTime)
        {
            SetCutoff(tTime / tHalfTime);
            tTime += Time.deltaTime;
            yield return null;
        }

		if(aCallback != null) aCallback();

		SetTexture(_texOut);

		tTime = 0;

		while (tTime < tHalfTime)
		{
			SetCutoff(1 - (tTime / tHalfTime));
			tTime += Time.deltaTime;
			yield return null;
		}

		SetCutoff(0);

		if(aEndCallback != null) aEndCallback();
    }

	public void FadeIn(float aTime, Action aCallback = null)
	{
		SetTexture(_texIn);

		if(_transition != null)
			StopCoroutine(_transition);

		_transition = StartCoroutine(Fade(aTime, true, aCallback));
	}

	public void FadeOut(float aTime, Action aCallback = null)
	{
		SetTexture(_texOut);

		if(_transition != null)
			StopCoroutine(_transition);

		_transition = StartCoroutine(Fade(aTime, false, aCallback));
	}

	private IEnumerator Fade(float aTime, bool aIn, Action aCallback = null)
	{
		float tTime = 0;

		while (tTime < aTime)
		{
			SetCutoff((aIn ? 0 : 1) + ((tTime / aTime)) * (aIn ? 1 : -1));
			yield return null;
			tTime += Time.deltaTime;
		}

		// The loop stops short of the end value, so the cutoff is snapped to it here.
		SetCutoff((aIn ? 1 : 0));

		if(aCallback != null) aCallback();
	}

    public void SetCutoff(float aValue)
    {
        _material.SetFloat("_Cutoff", aValue);
    }

	private void SetTexture(Texture2D aTex)
	{
		_material.SetTexture ("_TransitionTex", aTex);
	}

	public float GetCutoff()
	{
		return _material.GetFloat ("_Cutoff");
	}
}
