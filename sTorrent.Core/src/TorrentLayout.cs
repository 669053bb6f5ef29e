using MonoTorrent.BEncoding;

namespace sTorrent.Core;

/// <summary>
/// Раскладка по папкам, ОПРЕДЕЛЯЕМАЯ ТОРРЕНТОМ (не настройками): раздача должна
/// оставаться ровным зеркалом сети — нужный формат заранее неизвестен.
/// </summary>
public static class TorrentLayout
{
    /// <summary>
    /// Имя собственной папки, которую торрент требует при скачивании;
    /// null — не требует.
    /// </summary>
    public static string? OwnFolderName(byte[] torrentBytes)
    {
        try
        {
            // Malformed bencoding throws BEncodingException, which is caught below and turned into
            // null.
            var root = BEncodedValue.Decode<BEncodedDictionary>(torrentBytes);
            if (!root.TryGetValue("info", out var iv)
                || iv is not BEncodedDictionary info
                || !info.TryGetValue("name", out var nv) || nv is not BEncodedString name
                || name.Text.Length == 0)          // пустое имя — папки нет
                return null;

            // v1 (files) или v2 (file tree); без обоих ключей — null
            return IsFolderWithSingleFile(info) ? SafeFolderName(name.Text) : null;
        }
        catch (BEncodingException)
        {
            return null;
        }
    }

    /// <summary>null — файл не torrent или не читается (как null в byte-перегрузке).</summary>
    public static string? OwnFolderName(string torrentPath)
    {
        // A null path or a missing file gives null without an exception.
        if (torrentPath is null || !File.Exists(torrentPath))
            return null;

        try
        {
            return OwnFolderName(File.ReadAllBytes(torrentPath));
        }
        catch (IOException)
        {
            // Гонка: файл удалили между Exists() и чтением
            return null;
        }
    }

    // v1: папка только когда в списке files ровно один файл; одиночный файл
    // (ключ length) папки не требует. v2: единственный узел в file tree,
    // который сам не файл и содержит ровно один файл.
    private static bool IsFolderWithSingleFile(BEncodedDictionary info)
    {
        // A v1 multi-file list with exactly one entry still requires its own folder. Two or more
        // entries do not.
        if (info.TryGetValue("files", out var fv) && fv is BEncodedList list)
            return list.Count == 1;

        if (info.ContainsKey("length"))
            return false; // v1 без files — непременно одиночный файл

        // For v2, the root of the file tree must hold a single node that is a directory and not a
        // file.
        if (info.TryGetValue("file tree", out var tv)
            && tv is BEncodedDictionary tree
            && tree.Count == 1
            && tree.Single().Value is BEncodedDictionary sole
            && !sole.ContainsKey(""))       // "" означает конечный файл
        {
            return CountFiles(sole) == 1;
        }
        return false;
    }

    /// <summary>
    /// Only "" keys are counted, recursing into subdirectories. Values that are not dictionaries
    /// count as zero.
    /// </summary>
    private static int CountFiles(BEncodedDictionary node) =>
        node.Sum(entry => entry.Key.Text.Length == 0 // пустой ключ = payload конечного файла
            ? 1
            : entry.Value is BEncodedDictionary sub ? CountFiles(sub) : 0);

    public static string SafeFolderName(string name)
    {
        char[] invalid = Path.GetInvalidFileNameChars();
        // Every character that is invalid in a file name on the current platform becomes '_'.
        var safe = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        safe = safe.TrimEnd('.', ' ');     // недопустимо на Windows
        // A name made only of dots and spaces trims to empty. For example "..." becomes "_", so
        // the folder still gets a name.
        return safe.Length == 0 ? "_" : safe;
    }
}
