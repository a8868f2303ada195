/*
 * Game-over scene: starts its music, switches to the menu snapshot, and returns to scene 0 on
 * request.
 */
using UnityEngine;

public class GameOver : MonoBehaviour
{
    [SerializeField]
    private AudioClip _music;

    private void Start()
    {
        PelrezaTools.Audio.AudioManager.PlayMusic(_music);
        CGlobal.Inst.SetMenuSnapshot();
    }

    public void GoToMain()
    {
        LoadingScreen.Inst.LoadScene(0);
    }
}
