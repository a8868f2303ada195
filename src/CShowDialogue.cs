/*
 * Runs the dialogue scene: it loads a character's dialogue into a CDialogueInterpreter, types out
 * each text node, shows option buttons, and moves on to the next character or the ending when a
 * conversation runs out. LoadDialogue connects the interpreter to the character's variable
 * dictionary, a reputation branch resolver, and the add, sub and sprite instructions, so dialogue
 * files can change reputation and sprites. Update gates input with _typing and _transition. A key
 * or button press first finishes typing, then advances nodes that have one successor, while nodes
 * with several options wait for a click on a button that calls Next. Round 0 visits each character
 * in roster order, then the highest-reputation character speaks its next dialogue before scene 2
 * loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CShowDialogue : MonoBehaviour
{
    public static CShowDialogue Inst { get; private set; }

    [SerializeField]
    private CTyper _typer;

    [SerializeField]
    private TextAsset _dialogueAsset;

    [SerializeField]
    private GameObject _optionPref;
    [SerializeField]
    private Transform _optionsRoot;

    [SerializeField]
    private TextMeshProUGUI _reputation;

    [SerializeField]
    private TextMeshProUGUI _nameText;

    [SerializeField]
    private SpriteRenderer _characterSprite;

    [SerializeField]
    private Animator _indicator;

    [SerializeField]
    private Animator _charAnimator;

    [SerializeField]
    private FadeOutTransition _transitionObj;

    [SerializeField]
    private float _camZoom;

    [SerializeField] private float _winTransitionTime = 1f;

    [SerializeField]
    private AudioClip _music;

    /// <summary>
    /// Button pool that is reused across nodes and only grows; _optionTexts runs parallel to it.
    /// </summary>
    private List<Button> _options;
    private List<TextMeshProUGUI> _optionTexts;


    /// <summary>
    /// True while the typer is revealing text; a press then completes the text instead of
    /// advancing.
    /// </summary>
    private bool _typing;

    private CDialogueInterpreter _dialogue;
    private CCharacter _character;

    private const string ADD = "add";
    private const string SUBSTRACT = "sub";
    private const string CHANGE_SPRITE = "sprite";

    private const string REPUTATION = "reputation";

    private const string DEFAULT_SPRITE = "neutral";

    private readonly int ANIM_TYPING = Animator.StringToHash("typing");
    private readonly int ANIM_WAITING = Animator.StringToHash("waiting");
    private readonly int ANIM_CHAR_LEAVE = Animator.StringToHash("leave");
    private readonly int ANIM_CHAR_ENTER = Animator.StringToHash("enter");

    private readonly int TRIGGER_OUT = Animator.StringToHash("out");

    /// <summary>
    /// Blocks Update while a character change or the ending transition is pending.
    /// </summary>
    private bool _transition;

    private void Awake()
    {
        Inst = this;
        _options = new List<Button>();
        _optionTexts = new List<TextMeshProUGUI>();
        _transitionObj.SetCutoff(0);
    }

    private void Start()
    {
        _indicator.gameObject.SetActive(false);
        // CGlobal persists between scenes, so the progress counters and character variables are
        // reset here; reputation is not.
        CGlobal.currentCharacter = 0;
        CGlobal.round = 0;
        CGlobal.Inst.ClearCharacters();

        if (!CGlobal.usingArgs)
        {
            LoadChar();
        } else
        {
            _character = CGlobal.Inst.GetCurrentCharacter();
            // With launch arguments, the first extra argument is read as a dialogue file path for
            // the first roster character.
            ReadDialogue(Environment.GetCommandLineArgs()[1]);
        }
    

        PelrezaTools.Audio.AudioManager.PlayMusic(_music);
        CGlobal.Inst.SetDialogueSnapshot();
    }

    private void LoadChar()
    {
        // A previous character plays the leave animation, the first one plays enter.
        if(_character != null)
        {
            _charAnimator.Play(ANIM_CHAR_LEAVE);
        }
        else
        {
            _charAnimator.Play(ANIM_CHAR_ENTER);
        }

        _character = CGlobal.Inst.GetCurrentCharacter();
        _typer.SetText(string.Empty);
        _nameText.text = "??????";
        // Each character's dialogues are indexed by round: index 0 is the first-round conversation
        // and index 1 the winner's.
        TextAsset dAsset = _character.data.dialogues[CGlobal.round];
        // The delay lets the enter or leave animation play before the text starts.
        StartCoroutine(ReadDialogueAfter(dAsset, 2f));
    }

    public void SetDefaultSprite()
    {
        ChangeSprite(DEFAULT_SPRITE);
    }

    private void LoadNextCharacter()
    {
        CGlobal.currentCharacter++;
        if(CGlobal.Inst.CharAvailable())
        {
            LoadChar();
        }
        else
        {
            // After the last character, the camera zoom and the winner load go to the transition's
            // callbacks.
            _charAnimator.SetTrigger(TRIGGER_OUT);
            _transition = true;
            _transitionObj.StartTransition(_winTransitionTime, () =>
                {
                    Camera.main.orthographicSize = _camZoom;
                }, () =>
                {
                    LoadWinner();
                });
        }
    }

    private void LoadWinner()
    {
        _charAnimator.Play(ANIM_CHAR_ENTER);
        // The winner is chosen by reputation with ties broken at random, and round moves to 1
        // before dialogues is indexed.
        _character = CGlobal.Inst.GetWinner();
        ChangeSprite(DEFAULT_SPRITE);
        CGlobal.round++;

        _typer.SetText(string.Empty);
        _nameText.text = "?????";
        TextAsset dAsset = _character.data.dialogues[CGlobal.round];
        StartCoroutine(ReadDialogueAfter(dAsset, 2f));
    }

    private IEnumerator ReadDialogueAfter(TextAsset aText, float aTime)
    {
        yield return new WaitForSeconds(aTime);
        ReadDialogue(aText);
        // Clears the flag set when the last conversation ended, which lets input through once the
        // text starts.
        _transition = false;
    }

    public void ReadDialogue(string aPath)
    {
        // Without a chosen character, the first roster entry is used.
        if (_character == null)
            _character = CGlobal.Inst.GetCharacter(0);

        string text = File.ReadAllText(aPath, System.Text.Encoding.UTF8);
        LoadDialogue(text);

        if (_reputation != null)
            _reputation.text = _character.reputation.ToString();
    }

    public void ReadDialogue(TextAsset aText)
    {
        if (_character == null)
            _character = CGlobal.Inst.GetCharacter(0);
        LoadDialogue(aText.text);

        if (_reputation != null)
            _reputation.text = _character.reputation.ToString();
    }

    private void LoadDialogue(string aText)
    {
        _dialogue = new CDialogueInterpreter(aText);
        // The dictionary is shared, so Set nodes write into the character's variables, which carry
        // over from round 0 into the winner's dialogue.
        _dialogue.OverrideVariables(_character.variables);
        // Branches on reputation use comparison keys instead of exact matches.
        _dialogue.AddBranchException(REPUTATION, ReputationBranch);

        _dialogue.AddInstruction(ADD, Add);
        _dialogue.AddInstruction(SUBSTRACT, Substract);
        _dialogue.AddInstruction(CHANGE_SPRITE, ChangeSprite);

        _nameText.text = _character.data.charName;
        // Variables are not reset, which keeps the values shared with the character.
        _dialogue.StartDialogue();
        ShowDialogue();
    }

    private void Update()
    {
        if (_dialogue == null || _transition)
            return;

        if (Input.anyKeyDown)
        {
            if (!_typing)
            {
                // Only nodes with a single successor advance on a press; nodes with several
                // options need a button.
                if (_dialogue.currentNode.choices.Length == 1)
                    Next(0);
            }

            else
            {
                // Skipping the typing does the same work as the typer's completion callback.
                _typer.ForceEnd();
                _typing = false;
                ShowOptions();
                _indicator.Play(ANIM_WAITING);
            }
        }
    }

    public void Next(int aOption)
    {
        // Advance can run Set, Branch and instruction nodes that change reputation, so the label
        // refreshes afterwards.
        _dialogue.Advance(aOption);
        ShowDialogue();
        if(_reputation != null)
            _reputation.text = _character.reputation.ToString();
    }

    private void ShowDialogue()
    {
        ClearOptions();
        if (_dialogue.currentNode != null)
        {
            // Choice nodes serve as button labels, not lines, so landing on one goes straight
            // through to its successor.
            if (_dialogue.currentNode.type == CDialogueInterpreter.Type.Choice)
            {
                Next(0);
            }
            else if (_dialogue.currentNode.text != string.Empty)
            {
                _typing = true;
                _typer.SetText(_dialogue.currentNode.text, () =>
                {
                    _typing = false;
                    ShowOptions();
                    _indicator.Play(ANIM_WAITING);
                });
                _indicator.gameObject.SetActive(true);
                _indicator.Play(ANIM_TYPING);
            } else
            {
                // Empty text skips typing and shows the options at once.
                ShowOptions();
            }
        }
        else
        {
            // A null node ends the conversation and blocks input until the next one is read: round 0
            // moves to the next character, the final round loads scene 2.
            _transition = true;
            if (CGlobal.round == 0)
                LoadNextCharacter();
            else
                LoadingScreen.Inst.LoadScene(2);
        }
    }

    private void ShowOptions()
    {
        // A single successor shows no buttons; Update advances it on a press.
        if (_dialogue.currentNode.choices.Length > 1)
        {
            if (_options.Count < _dialogue.currentNode.choices.Length)
            {
                for(int i = 0; i < _options.Count; i++)
                {
                    _options[i].gameObject.SetActive(true);
                }

                for (int i = _options.Count; i < _dialogue.currentNode.choices.Length; i++)
                {
                    GameObject oObj = Instantiate(_optionPref, _optionsRoot);
                    Button oButton = oObj.GetComponent<Button>();
                    // Copies i so each listener keeps its own index instead of the loop variable's
                    // final value.
                    int ind = i;
                    oButton.onClick.AddListener(() => Next(ind));
                    _options.Add(oButton);
                    _optionTexts.Add(oObj.GetComponentInChildren<TextMeshProUGUI>());
                }
            }

            for (int i = 0; i < _dialogue.currentNode.choices.Length; i++)
            {
                // Each button shows the text of the successor node it leads to.
                _optionTexts[i].text = _dialogue.currentNode.choices[i].text;
                _options[i].gameObject.SetActive(true);
            }
        }
    }

    private void ClearOptions()
    {
        for(int i = 0; i < _options.Count; i++)
        {
            _options[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Non-numeric text gives 0, so the reputation change is zero.
    /// </summary>
    private int GetInt(string aVal)
    {
        int nVal = 0;
        int.TryParse(aVal, out nVal);
        return nVal;
    }

    /// <summary>
    /// Tests each key as a comparison against reputation, in stored order, and returns the first
    /// that holds; with keys ["&gt;=10", "&lt;0", "_default"] and reputation 4, both tests fail and
    /// the default successor is returned. The two-character operators are checked first so that
    /// "&gt;=" is not read as "&gt;", and keys with no operator are skipped.
    /// </summary>
    private CDialogueInterpreter.NodeData ReputationBranch(CDialogueInterpreter.NodeData aNode)
    {
        CDialogueInterpreter.NodeData defaultNode = null;
        for (int i = 0; i < aNode.choices.Length; i++)
        {
            if (aNode.values[i] == CDialogueInterpreter.DEFAULT_VALUE)
                defaultNode = aNode.choices[i];
            else
            {
                string val = aNode.values[i];
                if (val.StartsWith(">="))
                {
                    int rep = GetInt(val.Substring(2));
                    if (_character.reputation >= rep)
                        return aNode.choices[i];
                }
                else if (val.StartsWith(">"))
                {
                    int rep = GetInt(val.Substring(1));
                    if (_character.reputation > rep)
                        return aNode.choices[i];
                }
                else if (val.StartsWith("<="))
                {
                    int rep = GetInt(val.Substring(2));
                    if (_character.reputation <= rep)
                        return aNode.choices[i];
                }
                else if (val.StartsWith("<"))
                {
                    int rep = GetInt(val.Substring(1));
                    if (_character.reputation < rep)
                        return aNode.choices[i];
                }

            }
        }
        return defaultNode;
    }

    private void Add(string aVal)
    {
        _character.ChangeReputation(GetInt(aVal));
    }

    private void Substract(string aVal)
    {
        _character.ChangeReputation(-GetInt(aVal));
    }

    private void ChangeSprite(string aVal)
    {
        // An unknown sprite name leaves the current sprite unchanged.
        Sprite sprite = _character.GetSprite(aVal);
        if(sprite != null)
        {
            _characterSprite.sprite = sprite;
        }
    }
}
