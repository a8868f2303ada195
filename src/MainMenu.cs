/*
 * Main menu that shows one panel from _menues at a time, starting with the first, plays the menu
 * music and snapshot, and loads the dialogue scene when Play is called.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _menues;
    [SerializeField]
    private AudioClip _music;
    [SerializeField]
    private int _dialogueScene = 1;

    private void Awake()
    {
        _menues[0].SetActive(true);
        for (int i = 1; i < _menues.Length; i++)
            _menues[i].SetActive(false);
    }

    private void Start()
    {
        PelrezaTools.Audio.AudioManager.PlayMusic(_music);
        CGlobal.Inst.SetMenuSnapshot();
    }

    public void ShowMenu(GameObject aMenu)
    {
        for(int i = 0; i < _menues.Length; i++)
        {
            GameObject menu = _menues[i];
            // Compared by reference, so an object that is not in the list hides every panel.
            menu.SetActive(aMenu == menu);
        }
    }

    public void Play()
    {
        LoadingScreen.Inst.LoadScene(_dialogueScene);
    }
}
