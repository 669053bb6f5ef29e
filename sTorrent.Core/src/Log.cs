namespace sTorrent.Core;

public sealed record LogEntry(DateTime Time, string Message, LogLevel Level);

/// <summary>
/// The program's log: entries are kept for the Log tab, which may open after they were
/// written, and appended to <see cref="AppPaths.LogFile"/>.
/// </summary>
public static class Log
{
    private const int Kept = 1000;
    private static readonly object Sync = new();
    private static readonly Queue<LogEntry> Entries = new();

    /// <summary>Raised on the thread that wrote the entry.</summary>
    public static event Action<LogEntry>? EntryAdded;

    public static void Info(string message) => Add(LogLevel.Info, message);

    public static void Warning(string message) => Add(LogLevel.Warning, message);

    public static void Error(string message, Exception? ex = null) =>
        Add(LogLevel.Error, ex is null ? message : message + ": " + ex.Message);

    public static IEnumerable<LogEntry> Snapshot()
    {
        lock (Sync) return Entries.ToArray();
    }

    private static void Add(LogLevel level, string message)
    {
        var entry = new LogEntry(DateTime.Now, message, level);
        lock (Sync)
        {
            Entries.Enqueue(entry);
            if (Entries.Count > Kept) Entries.Dequeue();
            try
            {
                Directory.CreateDirectory(AppPaths.DataDirectory);
                File.AppendAllText(AppPaths.LogFile, $"{entry.Time:yyyy-MM-dd HH:mm:ss} {level}: {message}{Environment.NewLine}");
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                // The log file is a copy; the entry still reaches the window.
            }
        }
        EntryAdded?.Invoke(entry);
    }
}
