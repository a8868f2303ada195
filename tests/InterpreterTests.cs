/*
 * Tests CDialogueInterpreter directly on JSON arrays of nodes. A Start entry names the first node;
 * Text nodes follow next or offer Choice nodes; Branch picks a target by a variable's value; Set
 * writes variables; and Node runs registered instructions. Most tests call Start, which converts
 * quotes and calls StartDialogue. The assembly attribute turns off parallel runs for every test
 * class in the assembly, including those that share the loaded scene and standard error.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class InterpreterTests
{
    /// <summary>
    /// Starts a dialogue written with single quotes for brevity.
    /// </summary>
    private static CDialogueInterpreter Start(string aJson)
    {
        // Every single quote becomes a double quote, so dialogue text in these tests cannot
        // contain an apostrophe.
        CDialogueInterpreter tDialogue = new CDialogueInterpreter(aJson.Replace('\'', '"'));
        tDialogue.StartDialogue();
        return tDialogue;
    }

    [Fact]
    public void StartEntryLeadsToTextWhoseNextIsFollowedUntilAnUnknownIdEnds()
    {
        // The C# literal holds two backslashes, which JSON decodes to a backslash followed by n.
        // The interpreter then turns that pair into the real newline expected below.
        CDialogueInterpreter tDialogue = Start("[{'type':'Start','next':'a'},{'id':'a','type':'Text','name':'A\\\\nB','next':'b'}," +
            "{'id':'b','type':'Text','name':'C','next':'missing'}]");
        Assert.Equal("A\nB", tDialogue.currentNode.text);
        tDialogue.Advance();
        Assert.Equal("C", tDialogue.currentNode.text);
        // No node has the id 'missing', so advancing sets currentNode to null.
        tDialogue.Advance();
        Assert.Null(tDialogue.currentNode);
    }

    [Fact]
    public void ChoicesAreAllOfferedWithTheirLabelsAndAnOutOfRangeChoiceIsClamped()
    {
        CDialogueInterpreter tDialogue = Start("[{'type':'Start','next':'q'},{'id':'q','type':'Text','name':'Q','choices':['x','y','z']}," +
            "{'id':'x','type':'Choice','name':'X','next':'q'},{'id':'y','type':'Choice','name':'Y','next':'q'},{'id':'z','type':'Choice','name':'Z','next':'q'}]");
        CDialogueInterpreter.NodeData[] tChoices = tDialogue.currentNode.choices;
        // The labels are sorted before comparing, so the order of the choices array is not tested
        // here.
        Assert.Equal(new[] { "X", "Y", "Z" }, tChoices.Select(c => c.text).OrderBy(t => t));
        Assert.All(tChoices, c => Assert.Equal(CDialogueInterpreter.Type.Choice, c.type));

        // Index 5 with three choices is clamped to the last one, index 2. Index -1 is clamped to
        // index 0 further down.
        tDialogue.Advance(5);
        Assert.Same(tChoices[2], tDialogue.currentNode);
        // Each Choice's next is 'q', so advancing from a choice returns to the question.
        tDialogue.Advance();
        Assert.Equal("Q", tDialogue.currentNode.text);
        tDialogue.Advance(-1);
        Assert.Same(tChoices[0], tDialogue.currentNode);
    }

    [Fact]
    public void SetVariableIsBranchedOnAndDefaultIsTakenOnlyWhenNothingMatches()
    {
        // The branch first finds no value and takes _default, which sets v and branches again.
        CDialogueInterpreter tDialogue = Start("[{'type':'Start','next':'a'},{'id':'a','type':'Text','name':'A','next':'b'}," +
            "{'id':'b','type':'Branch','variable':'v','branches':{'_default':'d','1':'one'}}," +
            "{'id':'d','type':'Set','variable':'v','value':'1','next':'b'},{'id':'one','type':'Text','name':'One'}]");
        tDialogue.Advance();
        Assert.Equal("One", tDialogue.currentNode.text);
        Assert.Equal("1", tDialogue.GetVar("v"));
        // ToString includes a log line for each Set that ran.
        Assert.Contains("set: v = 1", tDialogue.ToString());
    }

    [Fact]
    public void BranchMatchingNothingWithNoDefaultEndsTheDialogue()
    {
        // v has never been set and the only key is '1', so with no _default the branch has nowhere
        // to go.
        CDialogueInterpreter tDialogue = Start("[{'type':'Start','next':'a'},{'id':'a','type':'Text','name':'A','next':'b'}," +
            "{'id':'b','type':'Branch','variable':'v','branches':{'1':'a'}}]");
        tDialogue.Advance();
        Assert.Null(tDialogue.currentNode);
    }

    [Fact]
    public void StartDialogueResetsVariablesAndStartsWhenThereAreNone()
    {
        CDialogueInterpreter tDialogue = new CDialogueInterpreter("[{\"type\":\"Start\",\"next\":\"a\"},{\"id\":\"a\",\"type\":\"Text\",\"name\":\"A\"}]");
        // The true argument resets variables before starting, and works when none exist yet.
        tDialogue.StartDialogue(true);
        Assert.Equal("A", tDialogue.currentNode.text);
        tDialogue.SetVar("v", "1");
        tDialogue.StartDialogue(true);
        Assert.Empty(tDialogue.GetVariables());
    }

    [Fact]
    public void NodeRunsRegisteredInstructionsWithTheirArgumentsAndIgnoresOthers()
    {
        // The Node's name holds space-separated instructions, each a slash, a name and an optional
        // colon with an argument.
        CDialogueInterpreter tDialogue = Start("[{'type':'Start','next':'a'},{'id':'a','type':'Text','name':'A','next':'n'}," +
            "{'id':'n','type':'Node','name':'/add:3 /unknown:1 /flag word','next':'b'},{'id':'b','type':'Text','name':'B'}]");
        List<string> tCalls = new List<string>();
        tDialogue.AddInstruction("add", a => tCalls.Add("add " + a));
        tDialogue.AddInstruction("flag", a => tCalls.Add("flag " + a));
        tDialogue.Advance();
        // '/unknown' has no handler and produces no call. '/flag' has no colon, so it gets an
        // empty argument, and 'word' after it produces no call.
        Assert.Equal(new[] { "add 3", "flag " }, tCalls);
        Assert.Equal("B", tDialogue.currentNode.text);
    }

    [Fact]
    public void BranchFunctionDecidesForItsVariable()
    {
        CDialogueInterpreter tDialogue = Start("[{'type':'Start','next':'a'},{'id':'a','type':'Text','name':'A','next':'b'}," +
            "{'id':'b','type':'Branch','variable':'reputation','branches':{'x':'x','y':'y'}}," +
            "{'id':'x','type':'Text','name':'X'},{'id':'y','type':'Text','name':'Y'}]");
        // For 'reputation', the function is given the Branch node and returns its second target,
        // y, instead of looking up the variable's value.
        tDialogue.AddBranchException("reputation", n => n.choices[1]);
        tDialogue.Advance();
        Assert.Equal("Y", tDialogue.currentNode.text);
    }
}
