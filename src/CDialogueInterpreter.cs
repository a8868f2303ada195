/*
 * Parses a JSON array of dialogue nodes into a linked graph and walks it one step at a time. The
 * constructor makes two passes: the first builds each NodeData and keeps its successor IDs as
 * strings, and the second turns those IDs into node references, so a node can point to one defined
 * later in the file. StartDialogue puts the cursor on the node that the Start entry names. Advance
 * moves the cursor and passes straight through Set, Branch and Node entries until it reaches a
 * Text or Choice node or null. Branches try registered branch functions before plain variable
 * matching, and the text of a Node entry is scanned for slash instructions that go to registered
 * callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class CDialogueInterpreter
{
    /// <summary>
    /// Advance stops on Text and Choice nodes; the other kinds are processed in passing.
    /// </summary>
    public enum Type { Text, Choice, Branch, Set, Node };
    private const string ID = "id";
    /// <summary>
    /// A node's displayed text is read from the JSON "name" key.
    /// </summary>
    private const string TEXT = "name";
    private const string TYPE = "type";
    private const string CHOICES = "choices";
    private const string BRANCHES = "branches";
    private const string NEXT = "next";
    private const string VALUE = "value";
    /// <summary>
    /// Branch key taken when no other value fits; it is public so custom branch functions can
    /// recognise it.
    /// </summary>
    public const string DEFAULT_VALUE = "_default";
    private const string VARIABLE = "variable";

    private const string TYPE_START = "Start";
    private const string TYPE_TEXT = "Text";
    private const string TYPE_CHOICE = "Choice";
    private const string TYPE_BRANCH= "Branch";
    private const string TYPE_NODE = "Node";
    private const string TYPE_SET = "Set";

    /// <summary>
    /// One node of the graph. choices holds the successors; for a Branch node, values runs parallel
    /// to choices and gives the value each successor needs, and for a Set node, values[0] is the
    /// value to assign.
    /// </summary>
    public class NodeData
    {
        public Type type;
        public string id;
        public string text;
        public NodeData[] choices;
        public string varName;
        public string[] values;

        public override string ToString()
        {
            string text = "\tType: " + type +
                "\n\tid: " + id +
                "\n\ttext: " + this.text +
                "\n\tchoices:";

            // values exists only for Set and Branch nodes, so it is read only for those types.
            if (type == Type.Set)
                text += "\n\tset: " + varName + " = " + values[0];

            int i = 0;
            foreach (NodeData nData in choices)
            {
                if (nData != null)
                {
                    text += "\n\t\t";
                    // The shared index i pairs each branch value with its successor.
                    if (type == Type.Branch)
                        text += values[i] + ": ";
                    text += choices[i].id;
                }
                else
                    text += "\n\t\tnull";

                i++;
            }

            return text;
        }
    }

    private JSONNode _data;
    private Dictionary<string, Action<string>> _instructions;
    private Dictionary<string, BranchFunction> _branchFunctions;

    private NodeData[] _nodes;
    private NodeData _start;
    private NodeData _currentNode;
    /// <summary>
    /// Created lazily by SetVar or GetVar unless OverrideVariables supplies a dictionary, in which
    /// case every write lands in the caller's dictionary.
    /// </summary>
    private Dictionary<string, string> _variables;

    public CDialogueInterpreter(string aData)
    {
        _data = JSON.Parse(aData);

        // Successor IDs per node, kept as strings until every node exists so that forward
        // references resolve in the second pass.
        string[][] choices = new string[_data.Count][];
        _nodes = new NodeData[_data.Count];

        string startID = string.Empty;
        for (int i = 0; i < _data.Count; i++)
        {
            JSONNode dNode = _data[i];

            string type = dNode[TYPE].Value;
            // If several Start entries exist, the last one wins.
            if (type == TYPE_START)
                startID = dNode[NEXT];

            NodeData nData = new NodeData();
            nData.id = dNode[ID].Value;
            // Literal backslash-n sequences in the JSON text become real line breaks.
            nData.text = dNode[TEXT].Value.Replace("\\n", "\n");

            // Unrecognised type strings, Start included, fall back to Node.
            if (type == TYPE_BRANCH)
                nData.type = Type.Branch;
            else if (type == TYPE_CHOICE)
                nData.type = Type.Choice;
            else if (type == TYPE_NODE)
                nData.type = Type.Node;
            else if (type == TYPE_SET)
                nData.type = Type.Set;
            else if (type == TYPE_TEXT)
                nData.type = Type.Text;
            else
                nData.type = Type.Node;

            JSONNode jChoices = dNode[CHOICES];
            // A node with a choices array links to every listed ID; otherwise its single successor
            // comes from next.
            if (jChoices != null)
            {
                choices[i] = new string[jChoices.Count];
                for (int j = 0; j < choices[i].Length; j++)
                    choices[i][j] = jChoices[j].Value;

                // The choice order is shuffled once at load, so the index that Advance receives
                // maps to a different option between loads but stays fixed for this interpreter.
                CRandom.Shuffle(choices[i]);
            }
            else
            {
                choices[i] = new string[1];
                choices[i][0] = dNode[NEXT];
            }

            if (nData.type == Type.Branch)
            {
                JSONNode jBranches = dNode[BRANCHES];
                nData.varName = dNode[VARIABLE];
                // branches must be a JSON object that maps values to target IDs, e.g.
                // {"high":"n5","_default":"n6"} gives values [high, _default] and successors [n5,
                // n6]; anything else turns the node into a plain Node that keeps the successors
                // found above.
                if (jBranches.Tag == JSONNodeType.Object)
                {
                    choices[i] = new string[jBranches.Count];
                    nData.values = new string[jBranches.Count];
                    int n = 0;
                    foreach (KeyValuePair<string, JSONNode> pair in jBranches.AsObject)
                    {
                        choices[i][n] = pair.Value.Value;
                        nData.values[n] = pair.Key;
                        n++;
                    }
                }
                else
                    nData.type = Type.Node;
            }
            else if (nData.type == Type.Set)
            {
                nData.values = new string[1];
                nData.values[0] = dNode[VALUE].Value;
                nData.varName = dNode[VARIABLE];
            }

            _nodes[i] = nData;
        }

        // Created here so handlers can be registered after construction through AddBranchException
        // and AddInstruction.
        _branchFunctions = new Dictionary<string, BranchFunction>();
        _instructions = new Dictionary<string, Action<string>>();

        for (int i = 0; i < _data.Count; i++)
        {
            NodeData nData = _nodes[i];
            // An ID that matches no node resolves to null, and reaching it ends the dialogue.
            nData.choices = new NodeData[choices[i].Length];
            for (int j = 0; j < choices[i].Length; j++)
            {
                nData.choices[j] = GetNodeByID(choices[i][j]);
            }
        }

        _start = GetNodeByID(startID);
    }

    public NodeData currentNode { get { return _currentNode; } }

    /// <summary>
    /// Linear scan; with duplicate IDs the first node in file order wins.
    /// </summary>
    private NodeData GetNodeByID(string aID)
    {
        foreach (NodeData n in _nodes)
        {
            if (n.id == aID)
                return n;
        }
        return null;
    }

    public override string ToString()
    {
        string text = string.Empty;
        for (int i = 0; i < _nodes.Length; i++)
        {
            text += "Node " + i + "\n" + _nodes[i] + "\n";
        }

        return text;
    }

    public void SetVar(string aVar, string aValue)
    {
        if (_variables == null)
            _variables = new Dictionary<string, string>();

        if (_variables.ContainsKey(aVar))
            _variables[aVar] = aValue;
        else
            _variables.Add(aVar, aValue);
    }

    /// <summary>
    /// Registers a handler that replaces exact string matching for branches on aVar; registering
    /// the same name twice makes Dictionary.Add throw.
    /// </summary>
    public void AddBranchException(string aVar, BranchFunction aFunction)
    {
        _branchFunctions.Add(aVar, aFunction);
    }

    /// <summary>
    /// A missing variable returns aDefault instead of throwing.
    /// </summary>
    public string GetVar(string aVar, string aDefault = "")
    {
        if (_variables == null)
            _variables = new Dictionary<string, string>();
        if (_variables.ContainsKey(aVar))
            return _variables[aVar];
        return aDefault;
    }

    /// <summary>
    /// Adopts the caller's dictionary by reference, so Set nodes write straight into it.
    /// </summary>
    public void OverrideVariables(Dictionary<string, string> aDict)
    {
        _variables = aDict;
    }

    public Dictionary<string, string> GetVariables()
    {
        return _variables;
    }

    /// <summary>
    /// Vars are reset only on request.
    /// </summary>
    public void StartDialogue(bool resetVars = false)
    {
        // Unlike Advance, this does not auto-run the start node when it is a Set, Branch or Node
        // entry.
        _currentNode = _start;

        if (resetVars && _variables != null)
            _variables.Clear();
    }

    /// <summary>
    /// Recurses through Set, Branch and Node entries, so on return currentNode is a Text or Choice
    /// node or null.
    /// </summary>
    public void Advance(int choice = 0)
    {
        // Branch nodes ignore the choice argument.
        if (_currentNode.type == Type.Branch)
        {
            if (_branchFunctions.ContainsKey(_currentNode.varName))
                _currentNode = _branchFunctions[_currentNode.varName](_currentNode);
            else
            {
                string var = GetVar(_currentNode.varName, string.Empty);
                bool done = false;
                NodeData defaultNode = null;
                // A default entry is remembered, but a later exact match still wins: values
                // [_default, red] with the variable set to red select the second successor.
                for (int i = 0; i < _currentNode.choices.Length; i++)
                {
                    if (_currentNode.values[i] == DEFAULT_VALUE)
                        defaultNode = _currentNode.choices[i];
                    else if (_currentNode.values[i] == var)
                    {
                        _currentNode = _currentNode.choices[i];
                        done = true;
                        break;
                    }
                }

                // With no match and no default the dialogue ends.
                if (!done)
                    _currentNode = defaultNode;
            }
        }
        else
        {
            // Out-of-range choices are clamped, e.g. choice 5 on a node with three successors
            // selects index 2.
            if (choice < 0)
                choice = 0;
            else if (choice >= _currentNode.choices.Length)
                choice = _currentNode.choices.Length - 1;

            _currentNode = _currentNode.choices[choice];
        }

        if (_currentNode != null)
        {
            // Set applies its value before moving on, so any branch that follows sees it.
            if (_currentNode.type == Type.Set)
            {
                SetVar(_currentNode.varName, _currentNode.values[0]);
                Advance();
            }
            else if (_currentNode.type == Type.Branch)
                Advance();
            else if (_currentNode.type == Type.Node)
            {
                // Node text is run as instructions and is never displayed.
                GetInstructions(_currentNode.text);
                Advance();
            }
        }
    }

    public void AddInstruction(string aName, Action<string> aFunction)
    {
        _instructions.Add(aName, aFunction);
    }

    /// <summary>
    /// Splits on spaces and reads each word that starts with a slash as name:argument; "/add:5"
    /// calls the add handler with "5", a bare "/sprite" passes an empty argument, unknown names are
    /// ignored, and text after a second colon is dropped.
    /// </summary>
    public void GetInstructions(string aText)
    {
        string[] words = aText.Split(' ');
        foreach (string w in words)
        {
            if (w.StartsWith("/"))
            {
                string[] instructions = w.Split(':');
                if (instructions.Length > 0)
                {
                    string instruction = instructions[0].Substring(1);
                    if (_instructions.ContainsKey(instruction))
                        _instructions[instruction](instructions.Length > 1 ? instructions[1] : string.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Custom branch resolver that receives the Branch node and returns the successor to move to,
    /// or null to end the dialogue.
    /// </summary>
    public delegate NodeData BranchFunction(NodeData aNode);
}
