// The start program: does the engine's part in place of Unity. It builds the three scenes that are
// not in the repository (menu, dialogue, game over), runs the frames, and lets a person play in the
// console. Art and sound are blank placeholders named for what they are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PelrezaTools.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Each Frame call sets Time.deltaTime to this, and a coroutine's wait drops by it every frame:
    /// CTyper's WaitForSeconds(.03f) becomes .03 - .05 = -.02 after one frame, so typing shows one
    /// character per frame.
    /// </summary>
    private const float FRAME_TIME = .05f;

    /// <summary>
    /// The transition material, one asset shared by every scene.
    /// </summary>
    private static readonly Material _transition = new Material { name = "transition" };

    public static void Main()
    {
        // Scenes have to be registered before the first load, because SceneManager.Complete calls
        // scenes[index] on the next frame and an index with no builder throws KeyNotFoundException
        // there.
        RegisterScenes();
        SceneManager.LoadSceneAsync(0);
        while (true)
        {
            // The do-while runs at least one frame after each input, so a click's effects and a
            // key from PressKey reach Update; it then keeps going while a coroutine or scene load
            // is under way, so the screen is printed only after, for example, a line has been
            // fully revealed.
            do
                EngineLoop.Frame(FRAME_TIME);
            while (EngineLoop.Running);

            List<Button> tButtons = PrintScreen();
            Console.Write("> ");
            string tLine = Console.ReadLine();
            // ReadLine gives null at the end of standard input, which ends the program.
            if (tLine == null)
                return;
            // Choices are 1-based, as PrintScreen numbers them: with two buttons "2" invokes the
            // second one's onClick, while "3" or other text is ignored and the loop runs and
            // prints again; only a blank or whitespace-only line counts as a key press.
            if (int.TryParse(tLine, out int tChoice) && tChoice >= 1 && tChoice <= tButtons.Count)
                tButtons[tChoice - 1].onClick.Invoke();
            else if (tLine.Trim() == string.Empty)
                EngineLoop.PressKey();
        }
    }

    public static void RegisterScenes()
    {
        // Keys are the build indexes given to SceneManager.LoadSceneAsync; Main loads index 0, the
        // menu, first.
        SceneManager.scenes[0] = BuildMenu;
        SceneManager.scenes[1] = BuildDialogue;
        SceneManager.scenes[2] = BuildGameOver;
    }

    /// <summary>
    /// Each active text with its object's name, the character's sprite, then the active buttons
    /// numbered.
    /// </summary>
    private static List<Button> PrintScreen()
    {
        Console.WriteLine();
        foreach (TextMeshProUGUI tText in UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>())
        {
            Transform tParent = tText.transform.parent;
            // Empty texts are left out, and so are button labels (a text whose parent has a
            // Button), since those are printed with the numbered buttons below.
            if (tText.text != string.Empty && (tParent == null || tParent.gameObject.GetComponent<Button>() == null))
                Console.WriteLine(tText.gameObject.name + ": " + tText.text);
        }
        foreach (SpriteRenderer tSprite in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>())
            Console.WriteLine(tSprite.gameObject.name + ": " + (tSprite.sprite == null ? "none" : tSprite.sprite.name));

        // FindObjectsOfType lists only components on active objects, in the order their objects
        // were made, so buttons are numbered in creation order and an inactive one, such as the
        // dialogue option template, gets no number.
        List<Button> tButtons = new List<Button>(UnityEngine.Object.FindObjectsOfType<Button>());
        for (int i = 0; i < tButtons.Count; i++)
            Console.WriteLine((i + 1) + ") " + tButtons[i].gameObject.GetComponentInChildren<TextMeshProUGUI>().text);
        return tButtons;
    }

    private static void BuildMenu()
    {
        AudioMixer tMixer = new AudioMixer { name = "mixer" };
        CGlobal tGlobal = Add<CGlobal>("Global");
        Set(tGlobal, "_charactersData", new[] { Character("Mira", "mira"), Character("Oskar", "oskar") });
        Set(tGlobal, "_snapshots", new[] { tMixer.FindSnapshot("Menu"), tMixer.FindSnapshot("Dialogue") });
        // Each weight array has one entry per snapshot in _snapshots, in the same order: Menu,
        // then Dialogue.
        Set(tGlobal, "_menuSnapshot", new[] { 1f, 0f });
        Set(tGlobal, "_dialogueSnapshot", new[] { 0f, 1f });

        AudioManager tAudio = tGlobal.gameObject.AddComponent<AudioManager>();
        Set(tAudio, "_mixer", tMixer);
        Set(tAudio, "_musicSource", tGlobal.gameObject.AddComponent<AudioSource>());
        Set(tAudio, "_fxSource", tGlobal.gameObject.AddComponent<AudioSource>());

        // Made a child of Global, so it is destroyed or kept together with that root object when a
        // scene loads.
        LoadingScreen tLoading = Add<LoadingScreen>("Loading screen", tGlobal.gameObject);
        Set(tLoading, "_transition", Transition(tLoading.gameObject));
        GameObject tLoadingText = AddText("Loading", "Loading...", tLoading.gameObject).gameObject;
        tLoadingText.SetActive(false);
        Set(tLoading, "_loadingObj", tLoadingText);

        AddCamera(true);
        PlaySFX tSfx = Add<PlaySFX>("Sounds");
        SimpleAudioEvent tClick = Sound("click");
        // One click handler shared by the menu buttons; AddButton adds it before each button's own
        // action, and UnityEvent calls listeners in the order added, so the click sound comes
        // first.
        UnityAction tPlayClick = () => tSfx.Play(tClick);

        MainMenu tMenu = Add<MainMenu>("Main menu");
        GameObject tMain = new GameObject("Main panel");
        GameObject tHelp = new GameObject("How to play panel");
        AddText("Title", "First Impressions", tMain);
        AddButton("Play", tMain, tPlayClick, tMenu.Play);
        AddButton("How to play", tMain, tPlayClick, () => tMenu.ShowMenu(tHelp));
        AddText("Help", "Type a button's number to press it, or an empty line to go on.", tHelp);
        AddButton("Back", tHelp, tPlayClick, () => tMenu.ShowMenu(tMain));
        Set(tMenu, "_menues", new[] { tMain, tHelp });
        Set(tMenu, "_music", Clip("menu music"));
    }

    private static void BuildDialogue()
    {
        AddCamera(true);
        CShowDialogue tShow = Add<CShowDialogue>("Dialogue scene");
        Set(tShow, "_nameText", AddText("Name", string.Empty, null));
        Set(tShow, "_reputation", AddText("Reputation", string.Empty, null));
        TextMeshProUGUI tLine = AddText("Says", string.Empty, null);
        CTyper tTyper = tLine.gameObject.AddComponent<CTyper>();
        Set(tTyper, "_text", tLine);
        Set(tShow, "_typer", tTyper);

        GameObject tOption = AddButton("Option", null).gameObject;
        tOption.SetActive(false);
        Set(tShow, "_optionPref", tOption);
        Set(tShow, "_optionsRoot", new GameObject("Options").transform);

        GameObject tChar = new GameObject("Character", typeof(SpriteRenderer), typeof(Animator), typeof(CAnimationEventHandler));
        Set(tShow, "_characterSprite", tChar.GetComponent<SpriteRenderer>());
        Set(tShow, "_charAnimator", tChar.GetComponent<Animator>());
        Set(tShow, "_indicator", Add<Animator>("Indicator"));
        Set(tShow, "_transitionObj", Transition(tShow.gameObject));
        Set(tShow, "_camZoom", 3f);
        Set(tShow, "_music", Clip("dialogue music"));

        PlaySFX tSfx = Add<PlaySFX>("Sounds");
        SimpleAudioEvent tSteps = Sound("footsteps");
        UnityEvent tLeave = new UnityEvent();
        tLeave.AddListener(() => tSfx.Play(tSteps));
        CAnimationEventHandler tHandler = tChar.GetComponent<CAnimationEventHandler>();
        Set(tHandler, "_target", tShow.gameObject);
        Set(tHandler, "_events", new[] { tLeave });
        Animator tAnimator = tChar.GetComponent<Animator>();
        // AddEvent hashes the state name with Animator.StringToHash, so a later Play or SetTrigger
        // has to be given the hash of the same name, "enter" or "leave".
        tAnimator.AddEvent("enter", "SendMessageToTarget", "SetDefaultSprite");
        tAnimator.AddEvent("leave", "SendMessageToTarget", "SetDefaultSprite");
        // The 0 passed to PlayEvent is the position of tLeave in the _events array set above,
        // whose listener plays the footsteps.
        tAnimator.AddEvent("leave", "PlayEvent", 0);
    }

    private static void BuildGameOver()
    {
        AddCamera(false);
        GameOver tOver = Add<GameOver>("Game over");
        Set(tOver, "_music", Clip("game over music"));
        AddText("End", "The evening is over. Thank you for playing.", null);
        // Bound straight to GoToMain with no click sound, unlike the menu's buttons.
        AddButton("Main menu", null, tOver.GoToMain);
    }

    private static CharacterData Character(string aName, string aId)
    {
        CharacterData tData = ScriptableObject.CreateInstance<CharacterData>();
        tData.charName = aName;
        tData.dialogues = new[] { Dialogue(aId + "_first.json"), Dialogue(aId + "_final.json") };
        tData.spriteNames = new[] { "neutral", "happy", "sad" };
        // Sprites are made in the order of spriteNames, so index i pairs name and sprite: "happy"
        // at 1 goes with the sprite named mira_happy.
        tData.sprites = Array.ConvertAll(tData.spriteNames, n => new Sprite { name = aId + "_" + n });
        return tData;
    }

    private static TextAsset Dialogue(string aFile)
    {
        // The file is read from a Dialogues folder beside the program; a missing file throws while
        // the menu scene is built, and nothing between here and Main catches it, so the program
        // stops.
        return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Dialogues", aFile)));
    }

    private static void AddCamera(bool aBlit)
    {
        Camera tCamera = Add<Camera>("Main camera");
        if (aBlit)
            tCamera.gameObject.AddComponent<SimpleBlit>().TransitionMaterial = _transition;
    }

    private static FadeOutTransition Transition(GameObject aObj)
    {
        FadeOutTransition tFade = aObj.AddComponent<FadeOutTransition>();
        Set(tFade, "_material", _transition);
        Set(tFade, "_texIn", new Texture2D { name = "transition in" });
        Set(tFade, "_texOut", new Texture2D { name = "transition out" });
        return tFade;
    }

    private static AudioClip Clip(string aName)
    {
        return new AudioClip { name = aName };
    }

    private static SimpleAudioEvent Sound(string aName)
    {
        SimpleAudioEvent tEvent = ScriptableObject.CreateInstance<SimpleAudioEvent>();
        tEvent.clip = Clip(aName);
        return tEvent;
    }

    private static TextMeshProUGUI AddText(string aName, string aText, GameObject aParent)
    {
        TextMeshProUGUI tText = Add<TextMeshProUGUI>(aName, aParent);
        tText.text = aText;
        return tText;
    }

    private static Button AddButton(string aLabel, GameObject aParent, params UnityAction[] aActions)
    {
        Button tButton = Add<Button>(aLabel, aParent);
        AddText("Label", aLabel, tButton.gameObject);
        foreach (UnityAction tAction in aActions)
            tButton.onClick.AddListener(tAction);
        return tButton;
    }

    private static T Add<T>(string aName, GameObject aParent = null) where T : Component
    {
        // The constructor attaches the Transform first, then a T, so GetComponent<T> below returns
        // that new component.
        GameObject tObj = new GameObject(aName, typeof(T));
        if (aParent != null)
            tObj.transform.SetParent(aParent.transform);
        return tObj.GetComponent<T>();
    }

    /// <summary>
    /// Sets a serialized field, as the engine's scene loader does.
    /// </summary>
    private static void Set(object aTarget, string aField, object aValue)
    {
        // With these flags GetField finds the type's own fields and inherited non-private ones,
        // but not a private field declared in a base class; a wrong name gives null and throws
        // NullReferenceException, and a value of the wrong type throws ArgumentException.
        aTarget.GetType().GetField(aField, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(aTarget, aValue);
    }
}
