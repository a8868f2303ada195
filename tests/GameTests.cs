/*
 * Plays the game end to end through a Player, which runs the start program as a separate process.
 * Each step finds the number Player.Button reports for a label, types it, and reads the screen
 * that follows. The screens are gathered into one log for checks made after play ends. Each test
 * owns one process inside a using block, so the process is killed if it is still running when the
 * test ends. The last test passes a temporary dialogue file's path as the program's first
 * argument.
 */
using System.IO;
using Xunit;

/// <summary>
/// The jobs as a player meets them, through the start program run as its own process.
/// </summary>
public class GameTests
{
    [Fact]
    public void PlaysFromTheMenuThroughBothMeetingsAndTheFinalToGameOverAndBackToTheMenu()
    {
        using (Player tGame = new Player())
        {
            string tLog = tGame.Screen();
            Assert.Contains("[sound] menu music", tLog);
            string tScreen = tGame.Do(Player.Button(tLog, "Play"));
            tLog += tScreen;
            // Each turn presses whichever known answer is shown, and sends an empty line when
            // neither is. The loop stops when a screen offers "Main menu" or after 30 turns.
            for (int i = 0; i < 30 && !tScreen.Contains("Main menu"); i++)
            {
                tScreen = tGame.Do(Player.Button(tScreen, "I love it.") ?? Player.Button(tScreen, "Mint, please.") ?? string.Empty);
                tLog += tScreen;
            }
            string tMenu = tGame.Do(Player.Button(tScreen, "Main menu"));
            Assert.Contains("[sound] menu music", tMenu);
            Assert.Contains("Name: ", tGame.Do(Player.Button(tMenu, "Play")));
            // Quit closes input and returns everything written to standard error, so an empty
            // result means no errors across the whole run.
            Assert.Equal(string.Empty, tGame.Quit());

            // These checks search the whole log, so they test that each line appeared but not the
            // order it appeared in.
            Assert.Contains("[sound] dialogue music", tLog);
            Assert.NotNull(Player.Button(tLog, "Not really."));
            Assert.Contains("Reputation: 0", tLog);
            Assert.Contains("Reputation: 2", tLog);
            Assert.Contains("Character: mira_happy", tLog);
            Assert.Contains("Character: oskar_neutral", tLog);
            Assert.Contains("Character: mira_neutral", tLog);
            Assert.Contains("[sound] footsteps", tLog);
            Assert.Contains("Says: You came back! I hoped you would.", tLog);
            // The final conversation branches on what the same character's first meeting set.
            Assert.Contains("Says: Shall we walk in the rain together?", tLog);
            Assert.Contains("[sound] game over music", tLog);
        }
    }

    [Fact]
    public void HowToPlayShowsItsPanelAndBackReturns()
    {
        using (Player tGame = new Player())
        {
            string tHelp = tGame.Do(Player.Button(tGame.Screen(), "How to play"));
            Assert.Contains("Help: ", tHelp);
            Assert.DoesNotContain("Title: ", tHelp);
            string tMain = tGame.Do(Player.Button(tHelp, "Back"));
            Assert.Contains("[sound] click", tMain);
            Assert.Contains("Title: ", tMain);
            Assert.DoesNotContain("Help: ", tMain);
        }
    }

    [Fact]
    public void DialogueFileGivenAsFirstArgumentIsReadForTheFirstCharacter()
    {
        string tPath = Path.GetTempFileName();
        // The file holds a Start entry and one Text node with two Choice nodes.
        File.WriteAllText(tPath, "[{\"type\":\"Start\",\"next\":\"a\"},{\"id\":\"a\",\"type\":\"Text\",\"name\":\"From the file\",\"choices\":[\"l\",\"r\"]}," +
            "{\"id\":\"l\",\"type\":\"Choice\",\"name\":\"Left\"},{\"id\":\"r\",\"type\":\"Choice\",\"name\":\"Right\"}]");
        using (Player tGame = new Player(tPath))
        {
            string tScreen = tGame.Do(Player.Button(tGame.Screen(), "Play"));
            Assert.Contains("Says: From the file", tScreen);
            Assert.NotNull(Player.Button(tScreen, "Left"));
            Assert.NotNull(Player.Button(tScreen, "Right"));
        }
        // The file is deleted only after the using block has ended the process.
        File.Delete(tPath);
    }
}
