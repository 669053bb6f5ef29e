using System.Diagnostics;
using System.Globalization;

namespace sTorrent.Core;

/// <summary>The values a "run program" command line can name; State is the sum of flags that RunProgramPage lists.</summary>
public sealed record CommandContext(
    string File, string Folder, string Name, int State, string Label, string Tracker, string Status, string InfoHash);

/// <summary>Runs the command configured for a finished torrent or a state change.</summary>
public static class CommandRunner
{
    /// <summary>
    /// Fills in %F %D %N %S %L %T %M %I and starts the program named first on the line (in quotes
    /// when its path has spaces). An empty command does nothing; a failure to start is logged.
    /// </summary>
    public static void Run(string commandLine, CommandContext ctx)
    {
        if (string.IsNullOrWhiteSpace(commandLine))
            return;

        var values = new Dictionary<char, string>
        {
            ['F'] = ctx.File, ['D'] = ctx.Folder, ['N'] = ctx.Name, ['S'] = ctx.State.ToString(CultureInfo.InvariantCulture),
            ['L'] = ctx.Label, ['T'] = ctx.Tracker, ['M'] = ctx.Status, ['I'] = ctx.InfoHash,
        };
        var line = new System.Text.StringBuilder();
        string text = commandLine.Trim();
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '%' && i + 1 < text.Length && values.TryGetValue(text[i + 1], out string? value))
            {
                line.Append(value);
                i++;
            }
            else
                line.Append(text[i]);
        }

        string full = line.ToString();
        int end = full.StartsWith("\"") ? full.IndexOf('"', 1) : full.IndexOf(' ');
        if (end < 0) end = full.Length;
        string program = full.Substring(0, end).Trim('"');
        string arguments = end < full.Length ? full.Substring(end + 1).Trim() : "";
        try
        {
            Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false })?.Dispose();
        }
        catch (Exception ex)
        {
            Log.Error(Translation.Format("Не удалось запустить «{0}»", full), ex);
        }
    }
}
