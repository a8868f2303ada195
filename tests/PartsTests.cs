/*
 * Loads the menu scene in this process once, then advances the engine in fixed frames of
 * FRAME_TIME seconds. Private fields are read or set through reflection. Because all tests share
 * CGlobal.Inst, its characters and the loading screen, they depend on the assembly's disabled
 * parallelism. The last test plays scene 1 to game over and then reloads scene 0 for the others.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PelrezaTools.Audio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The parts that the scenes join, in the start program's menu scene loaded in this process.
/// </summary>
public class PartsTests
{
    /// <summary>
    /// At 0.05 seconds per frame, a one-second transition takes about twenty frames.
    /// </summary>
    private const float FRAME_TIME = .05f;

    /// <summary>
    /// Runs once before any test in this class, so every test finds the menu scene loaded.
    /// </summary>
    static PartsTests()
    {
        Program.RegisterScenes();
        SceneManager.LoadSceneAsync(0);
        EngineLoop.Frame(FRAME_TIME);
    }

    /// <summary>
    /// Steps frames until EngineLoop reports that nothing is running, so transitions and loads
    /// finish before the next check. It never returns if something keeps running.
    /// </summary>
    private static void RunFrames()
    {
        while (EngineLoop.Running)
            EngineLoop.Frame(FRAME_TIME);
    }

    [Fact]
    public void MenuMovesTheMixerToTheMenuSnapshot()
    {
        UnityEngine.Audio.AudioMixerSnapshot[] tSnapshots = (UnityEngine.Audio.AudioMixerSnapshot[])typeof(CGlobal)
            .GetField("_snapshots", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CGlobal.Inst);
        // The first snapshot is at full weight and the second at zero.
        Assert.Equal(new[] { 1f, 0f }, tSnapshots.Select(s => s.weight));
    }

    [Fact]
    public void PlaySFXPlaysTheEventWithItsPriority()
    {
        SimpleAudioEvent tEvent = ScriptableObject.CreateInstance<SimpleAudioEvent>();
        tEvent.clip = new AudioClip { name = "bell" };
        tEvent.priority = 7;
        Object.FindObjectOfType<PlaySFX>().Play(tEvent);
        // Single throws unless exactly one source has the new clip.
        AudioSource tSource = Object.FindObjectsOfType<AudioSource>().Single(s => s.clip == tEvent.clip);
        Assert.Equal(7, tSource.priority);
        Assert.False(tSource.loop);
    }

    [Fact]
    public void TransitionCoversCallsBackUncoversAndFadesGoToTheirEnds()
    {
        GameObject tLoading = LoadingScreen.Inst.gameObject;
        tLoading.SetActive(true);
        FadeOutTransition tFade = tLoading.GetComponent<FadeOutTransition>();
        float tCovered = -1;
        bool tEnded = false;
        // The first callback records the cutoff at the moment the screen is covered. The second
        // records that the uncovering has finished.
        tFade.StartTransition(1f, () => tCovered = tFade.GetCutoff(), () => tEnded = true);
        RunFrames();
        Assert.InRange(tCovered, .85f, 1f);
        Assert.True(tEnded);
        // After the uncovering the cutoff is back at 0. FadeIn ends at 1 and FadeOut at 0.
        Assert.Equal(0, tFade.GetCutoff());

        bool tIn = false;
        tFade.FadeIn(.5f, () => tIn = true);
        RunFrames();
        Assert.True(tIn);
        Assert.Equal(1, tFade.GetCutoff());
        tFade.FadeOut(.5f);
        RunFrames();
        Assert.Equal(0, tFade.GetCutoff());
        tLoading.SetActive(false);
    }

    [Fact]
    public void WinnerIsAmongThoseTiedForTheHighestReputation()
    {
        CCharacter tFirst = CGlobal.Inst.GetCharacter(0), tSecond = CGlobal.Inst.GetCharacter(1);
        // Changing by 3 minus the current value leaves both characters at exactly 3.
        tFirst.ChangeReputation(3 - tFirst.reputation);
        tSecond.ChangeReputation(3 - tSecond.reputation);
        HashSet<CCharacter> tWinners = new HashSet<CCharacter>();
        // Fifty calls are enough for both tied characters to show up, since the winner varies
        // between calls when there is a tie.
        for (int i = 0; i < 50; i++)
            tWinners.Add(CGlobal.Inst.GetWinner());
        Assert.Equal(2, tWinners.Count);

        // The second character now has 4 and is the only one at the top.
        tSecond.ChangeReputation(1);
        Assert.Same(tSecond, CGlobal.Inst.GetWinner());
    }

    [Fact]
    public void AnimationEventOutOfRangeDoesNothing()
    {
        CAnimationEventHandler tHandler = new GameObject("handler", typeof(CAnimationEventHandler)).GetComponent<CAnimationEventHandler>();
        int tCalls = 0;
        UnityEvent tEvent = new UnityEvent();
        tEvent.AddListener(() => tCalls++);
        typeof(CAnimationEventHandler).GetField("_events", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tHandler, new[] { tEvent });
        // With a single event, -1 and 1 are both out of range, so only PlayEvent(0) adds a call.
        tHandler.PlayEvent(-1);
        tHandler.PlayEvent(1);
        tHandler.PlayEvent(0);
        Assert.Equal(1, tCalls);
        Object.Destroy(tHandler.gameObject);
    }

    [Fact]
    public void KeysPressedWhileTheNextCharacterTheWinnerOrGameOverLoadsAreIgnored()
    {
        // Sets the static usingArgs property to false before the game scene loads.
        typeof(CGlobal).GetProperty("usingArgs").SetValue(null, false);
        TextWriter tStdErr = System.Console.Error;
        StringWriter tErrors = new StringWriter();
        // Anything written to standard error during play is captured here. The original writer is
        // restored once play ends.
        System.Console.SetError(tErrors);
        SceneManager.LoadSceneAsync(1);
        EngineLoop.Frame(FRAME_TIME);
        // A key on every frame, or the first option where options are shown, until game over.
        int tFrames = 0;
        // Play lasts until no CShowDialogue is left, or stops at the 5000-frame limit.
        for (; tFrames < 5000 && Object.FindObjectOfType<CShowDialogue>() != null; tFrames++)
        {
            Button[] tButtons = Object.FindObjectsOfType<Button>();
            if (tButtons.Length > 0)
                tButtons[0].onClick.Invoke();
            else
                EngineLoop.PressKey();
            EngineLoop.Frame(FRAME_TIME);
        }
        System.Console.SetError(tStdErr);
        SceneManager.LoadSceneAsync(0);
        RunFrames();

        // Reaching 5000 would mean game over never came. Errors written during play would fail the
        // second check.
        Assert.InRange(tFrames, 1, 4999);
        Assert.Equal(string.Empty, tErrors.ToString());
    }
}
