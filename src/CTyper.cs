/*
 * Shows a string on its TextMeshProUGUI one character longer each step, waiting _charTime between
 * steps, and runs the callback once the last character is shown. SetText and ForceEnd both stop
 * the current typing first, so at most one Type coroutine runs per CTyper.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Reveals a text one character at a time, then calls back; ForceEnd shows it all at once without
/// the callback.
/// </summary>
public class CTyper : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _text;
    [SerializeField]
    private float _charTime = .03f;

    private string _fullText = string.Empty;
    private Coroutine _typing;

    public void SetText(string aText, Action aCallback = null)
    {
        StopTyping();
        _fullText = aText;
        _text.text = string.Empty;
        // An empty text starts no coroutine, so its callback is never called.
        if (aText != string.Empty)
            _typing = StartCoroutine(Type(aCallback));
    }

    public void ForceEnd()
    {
        StopTyping();
        _text.text = _fullText;
    }

    private void StopTyping()
    {
        if (_typing != null)
            StopCoroutine(_typing);
        _typing = null;
    }

    private IEnumerator Type(Action aCallback)
    {
        for (int i = 1; i <= _fullText.Length; i++)
        {
            _text.text = _fullText.Substring(0, i);
            yield return new WaitForSeconds(_charTime);
        }

        _typing = null;
        if (aCallback != null)
            aCallback();
    }
}
