/*
 * Persistent singleton that owns the shuffled character roster, the round and current-character
 * counters, and audio snapshot switching. Inst finds an existing instance or creates a new
 * GameObject to hold one. Awake destroys duplicates and keeps the survivor across scene loads. The
 * survivor builds the roster from the serialized data and shuffles it, and usingArgs records
 * whether the process was started with extra command-line arguments.
 */
using PelrezaTools.Audio;
using System;
using UnityEngine;
using UnityEngine.Audio;

public class CGlobal : MonoBehaviour
{
    private static CGlobal _inst;
    public static CGlobal Inst
    {
        get
        {
            if (_inst == null)
            {
                // Looks for an instance in the scene first, so access before that instance's Awake
                // still returns it.
                _inst = FindObjectOfType<CGlobal>();
                if (_inst == null)
                    _inst = new GameObject("Global", typeof(CGlobal)).GetComponent<CGlobal>();
            }
            return _inst;
        }
    }

    [SerializeField]
    private CharacterData[] _charactersData;
    [SerializeField]
    private AudioMixerSnapshot[] _snapshots;

    [SerializeField]
    private float[] _menuSnapshot;

    [SerializeField]
    private float[] _dialogueSnapshot;

    private CCharacter[] _characters;

    /// <summary>
    /// These are static, so they outlive scene loads whatever happens to the instance, and callers
    /// reset them.
    /// </summary>
    public static int currentCharacter = 0;
    public static int round = 0;

    private string[] _arguments;
    public static bool usingArgs { get; private set; }

    private void Awake()
    {
        if (Inst != null && Inst != this)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        _characters = new CCharacter[_charactersData.Length];
        for (int i = 0; i < _characters.Length; i++)
        {
            CCharacter nChar = new CCharacter();
            nChar.SetData(_charactersData[i]);
            _characters[i] = nChar;
        }
        // The shuffle sets the order in which characters appear, because callers walk the roster
        // by index.
        CRandom.Shuffle(_characters);

        _arguments = Environment.GetCommandLineArgs();
        // The first argument is the executable path, so more than one element means extra
        // arguments were passed.
        if (_arguments.Length > 1)
        {
            usingArgs = true;
        }
    }

    public CCharacter GetCharacter(int aIndex)
    {
        return _characters[aIndex];
    }

    public CCharacter GetCurrentCharacter()
    {
        return _characters[currentCharacter];
    }

    public bool CharAvailable()
    {
        return currentCharacter >= 0 && currentCharacter < _characters.Length;
    }

    public void ClearCharacters()
    {
        for (int i = 0; i < _characters.Length; i++)
        {
            _characters[i].Clear();
        }
    }

    /// <summary>
    /// Finds the highest reputation, then scans from a random index and wraps around, returning the
    /// first character that reaches it, so ties break at random; e.g. reputations [3, 5, 5] with a
    /// start of 2 return the third character.
    /// </summary>
    public CCharacter GetWinner()
    {
        int highest = _characters[0].reputation;
        for (int i = 1; i < _characters.Length; i++)
        {
            CCharacter ch = _characters[i];
            if(ch.reputation > highest)
            {
                highest = ch.reputation;
            }
        }

        int start = UnityEngine.Random.Range(0, _characters.Length);
        for(int i = 0; i < _characters.Length; i++)
        {
            CCharacter ch = _characters[start];
            if(ch.reputation >= highest)
            {
                return ch;
            }

            start++;
            if (start >= _characters.Length)
                start = 0;
        }

        return null;
    }

    public void SetDialogueSnapshot()
    {
        // Blends over one second to the weights in _dialogueSnapshot, which pair by index with
        // _snapshots.
        AudioManager.GetAudioMixer().TransitionToSnapshots(_snapshots, _dialogueSnapshot, 1f);
    }

    public void SetMenuSnapshot()
    {
        AudioManager.GetAudioMixer().TransitionToSnapshots(_snapshots, _menuSnapshot, 1f);
    }
}
