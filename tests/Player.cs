using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Runs the start program as its own process, as a player does, and reads each screen up to its
/// prompt.
/// </summary>
internal sealed class Player : IDisposable
{
    private readonly Process _process;

    public Player(params string[] aArgs)
    {
        ProcessStartInfo tInfo = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        tInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        foreach (string tArg in aArgs)
            tInfo.ArgumentList.Add(tArg);
        _process = Process.Start(tInfo);
    }

    public string Screen()
    {
        StringBuilder tText = new StringBuilder();
        Task tRead = Task.Run(() =>
        {
            int tChar;
            while ((tChar = _process.StandardOutput.Read()) >= 0)
            {
                tText.Append((char)tChar);
                string tSoFar = tText.ToString();
                if (tSoFar == "> " || tSoFar.EndsWith("\n> "))
                    return;
            }
        });
        Assert.True(tRead.Wait(TimeSpan.FromSeconds(60)), "no prompt after: " + tText);
        return tText.ToString();
    }

    public string Do(string aLine)
    {
        _process.StandardInput.WriteLine(aLine);
        return Screen();
    }

    /// <summary>
    /// Ends the input, as the player does, and returns what the program wrote to standard error.
    /// </summary>
    public string Quit()
    {
        _process.StandardInput.Close();
        string tErrors = _process.StandardError.ReadToEnd();
        _process.WaitForExit();
        return tErrors;
    }

    /// <summary>
    /// The number to type for the button with this label on the screen, or null.
    /// </summary>
    public static string Button(string aScreen, string aLabel)
    {
        Match tMatch = Regex.Match(aScreen, @"(?m)^(\d+)\) " + Regex.Escape(aLabel) + "\r?$");
        return tMatch.Success ? tMatch.Groups[1].Value : null;
    }

    public void Dispose()
    {
        if (!_process.HasExited)
            _process.Kill();
        _process.Dispose();
    }
}
