namespace sTorrent.Core;

/// <summary>
/// Labels are paths of segments separated by '\' ("Movies\Horror"); with label folders
/// each segment is a subfolder of the download folder.
/// </summary>
public static class LabelPath
{
    public static string[] SplitSegments(string label) =>
        (label ?? "").Split(['\\'], StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();

    /// <summary>Trimmed segments without empty ones; a blank label gives "".</summary>
    public static string Normalize(string label) => string.Join("\\", SplitSegments(label));

    /// <summary>The label itself and each group above it: "Movies\Horror" gives "Movies" and "Movies\Horror".</summary>
    public static IEnumerable<string> Ancestors(string label)
    {
        string[] segments = SplitSegments(label);
        for (int i = 1; i <= segments.Length; i++)
            yield return string.Join("\\", segments.Take(i));
    }

    /// <summary>True for the label itself and for labels inside it, whatever the case.</summary>
    public static bool IsSameOrChild(string label, string ancestor)
    {
        label = Normalize(label);
        ancestor = Normalize(ancestor);
        return string.Equals(label, ancestor, StringComparison.OrdinalIgnoreCase)
            || (ancestor.Length > 0 && label.StartsWith(ancestor + "\\", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The root, with the label's segments as subfolders when a label is given.</summary>
    public static string Resolve(string root, string? label) =>
        Path.Combine([root, .. SplitSegments(label ?? "")]);

    /// <summary>Whether two paths name the same folder, ignoring case and a trailing separator; an
    /// empty path equals only an empty path.</summary>
    public static bool PathEquals(string a, string b)
    {
        if (a.Length == 0 || b.Length == 0)
            return a.Length == b.Length;
        static string Full(string p) =>
            Path.GetFullPath(p).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return string.Equals(Full(a), Full(b), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>A message for a folder path that cannot be used, or null when it can.</summary>
    public static string? FindFolderProblem(string path)
    {
        if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            return Translation.Format("Путь «{0}» содержит недопустимые символы.", path);
        if (File.Exists(path))
            return Translation.Format("«{0}» — это файл, а не папка.", path);
        return null;
    }
}
