using System.Text.Json;

namespace sTorrent.Core;

/// <summary>
/// Reads and writes the program's JSON data files. A file that cannot be read is copied aside
/// and reported once through <see cref="TakeFailures"/>; the caller starts with empty data.
/// </summary>
public static class JsonFile
{
    public sealed record Failure(string Path, string? BrokenCopy);

    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private static readonly List<Failure> Failures = new();

    /// <summary>Null when the file is missing or unreadable.</summary>
    public static T? Load<T>(string path) where T : class
    {
        if (!File.Exists(path))
            return null;
        try
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options);
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            string? copy = path + ".broken-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
            try { File.Copy(path, copy, true); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { copy = null; }
            Log.Warning(Translation.Format("Файл {0} не прочитан: {1}", path, ex.Message));
            lock (Failures) Failures.Add(new Failure(path, copy));
            return null;
        }
    }

    /// <summary>IO errors reach the caller.</summary>
    public static void Save<T>(string path, T value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(value, Options));
    }

    /// <summary>The failures since the last call.</summary>
    public static IEnumerable<Failure> TakeFailures()
    {
        lock (Failures)
        {
            var taken = Failures.ToArray();
            Failures.Clear();
            return taken;
        }
    }
}
