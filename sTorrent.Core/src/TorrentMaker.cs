using System.Text.RegularExpressions;
using MonoTorrent;
using MonoTorrent.BEncoding;

namespace sTorrent.Core;

/// <summary>
/// Создание .torrent из файла или папки с диска.
/// Настройки по образцу uTorrent: трекеры с резервными, размер блока и приватность.
/// </summary>
public sealed class NewTorrentOptions
{
    /// <summary>Файл или папка — ровно то, что сидируется: в торрент входит само</summary>
    public string SourcePath { get; set; } = "";

    /// <summary>Трекеры по строкам; наборы разделены пустой строкой —
    /// каждый блок резервный набор.</summary>
    public string Trackers { get; set; } = "";

    /// <summary>
    /// Веб-сиды по BEP-19: файлы торрента берутся по таким HTTP-ссылкам.
    /// Адреса должны раздавать ровно ЭТИ файлы.
    /// </summary>
    public string WebSeeds { get; set; } = "";

    /// <summary>Комментарий торрента: кто, для кого и что внутри — видно при добавлении.</summary>
    public string Comment { get; set; } = "";

    /// <summary>Пропустить файлы — маска или имя файла, через «;» или «,».</summary>
    public string SkipFiles { get; set; } = "";

    /// <summary>Размер блока в байтах (степень двойки); 0 — библиотека сама</summary>
    public int PieceLength { get; set; }

    /// <summary>Приватный торрент (BEP-27): без DHT, PEX и LSD — свои трекеры</summary>
    public bool Private { get; set; }
}

public static class TorrentMaker
{
    /// <summary>
    /// Текст трекеров → трекеры по резервным наборам (BEP-12):
    /// блоки через пустую строку, в каждом — трекеры через строку.
    /// </summary>
    public static List<List<string>> ParseTrackerTiers(string text)
    {
        var tiers = new List<List<string>>();
        var current = new List<string>();

        // Line endings are normalised first, so CRLF, CR and LF input all split the same way.
        foreach (string raw in text.ReplaceLineEndings("\n").Split('\n'))
        {
            string line = raw.Trim();
            // Several blank lines in a row never produce an empty tier.
            if (line.Length == 0)
            {
                // Пустая строка — конец резервного набора (дубли между наборами не нужны)
                if (current.Count > 0) tiers.Add(current);
                current = [];
                continue;
            }

            // One bad line rejects the whole text, not just that tracker.
            if (!Uri.TryCreate(line, UriKind.Absolute, out _))
                throw new ArgumentException(Translation.Format("Некорректный адрес трекера: {0}", line));

            // The first occurrence wins. Example: "a\nb\n\na\nc" gives [[a, b], [c]].
            if (!tiers.Any(t => t.Contains(line)) && !current.Contains(line))
                current.Add(line);
        }

        if (current.Count > 0)
            tiers.Add(current);
        return tiers;
    }

    /// <summary>
    /// Blank lines are dropped, anything that is not http or https throws, and duplicates collapse
    /// to one.
    /// </summary>
    private static List<string> ParseWebSeeds(string text) =>
        text.ReplaceLineEndings("\n")
            .Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0)
            .Select(line => Uri.TryCreate(line, UriKind.Absolute, out var u)
                            && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps)
                ? line
                : throw new ArgumentException(
                    Translation.Format("Веб-сид должен быть адресом http:// или https://: {0}", line)))
            .Distinct().ToList();

    /// <summary>
    /// Источник файлов: весь выбранный путь, за вычетом пропущенных по маске.
    /// </summary>
    public static ITorrentFileSource CreateSource(string path, string skipFiles)
    {
        // The trailing separator is trimmed so that "dir/" names the folder itself. SeedSavePath
        // normalises the path the same way, so the two stay consistent.
        path = Path.GetFullPath(path.Trim().TrimEnd(
            Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

        if (!File.Exists(path) && !Directory.Exists(path))
            throw new FileNotFoundException(Translation.Format("Не найден файл или папка: {0}", path));

        var source = new TorrentFileSource(path);
        // Masks are matched case-insensitively against the file name only, not the folder part.
        // Example: "*.txt; thumbs.db".
        string[] masks = [.. skipFiles.Split([';', ',']).Select(m => m.Trim()).Where(m => m.Length > 0)];

        var kept = source.Files
            .Where(f => !masks.Any(m => Regex.IsMatch(Path.GetFileName(f.Destination),
                "^" + Regex.Escape(m).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase)))
            .ToList();

        // An empty result is rejected here, whether masks skipped everything or the folder had
        // nothing in it.
        if (kept.Count == 0)
            throw new InvalidOperationException(Translation.Translate("В источнике нет файлов для торрента (все пропущены или папка пуста)."));
        if (kept.All(f => f.Length == 0))
            throw new InvalidOperationException(Translation.Translate("Все файлы источника пустые — торрент из них не создать."));

        // The name comes from the unfiltered source, so skipping files never changes the torrent
        // name.
        return new FilteredSource(source.TorrentName, kept);
    }

    private sealed class FilteredSource(string name, List<FileMapping> files) : ITorrentFileSource
    {
        public IEnumerable<FileMapping> Files => files;
        public string TorrentName => name;
    }

    /// <summary>Родительская папка источника: в ней лежит и сам путь</summary>
    public static string SeedSavePath(string sourcePath) =>
        Path.GetDirectoryName(Path.GetFullPath(sourcePath.Trim().TrimEnd(
            Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)))!;

    /// <summary>
    /// Кандидаты размера блока: степени двойки 16 КиБ — 16 МиБ.
    /// </summary>
    public static readonly int[] PieceSizes = Enumerable.Range(14, 11).Select(p => 1 << p).ToArray();

    /// <summary>Хеширование — дорогое: в своём потоке, отчёт только при росте прогресса</summary>
    public static async Task<byte[]> CreateAsync(
        NewTorrentOptions options, string createdBy,
        IProgress<double>? progress = null, CancellationToken token = default)
    {
        var input = CreateSource(options.SourcePath, options.SkipFiles);
        var tiers = ParseTrackerTiers(options.Trackers);
        var webSeeds = ParseWebSeeds(options.WebSeeds);

        var creator = new TorrentCreator(TorrentType.V1Only)
        {
            CreatedBy = createdBy
        };
        creator.Announces.AddRange(tiers);
        // Web seeds are written as GetRight-style HTTP seeds (BEP-19).
        creator.GetrightHttpSeeds.AddRange(webSeeds);

        // A comment made only of whitespace leaves the field unset.
        if (options.Comment.Trim().Length > 0)
            creator.Comment = options.Comment.Trim();
        // Zero or a negative value leaves the piece length to the library.
        if (options.PieceLength > 0)
            creator.PieceLength = options.PieceLength;
        if (options.Private)
            creator.Private = true;

        // The lock serialises the Hashed handler with the final report.
        object gate = new();
        double reported = 0;
        bool done = false; // после CreateAsync хешер молчит, а на прогресс — ровно сто
        if (progress is not null)
            creator.Hashed += (_, e) =>
            {
                // A zero overall size counts as fully hashed instead of dividing by zero. Reported
                // values are fractions from 0 to 1.
                double value = e.OverallSize == 0 ? 1 : e.OverallBytesHashed / (double)e.OverallSize;
                lock (gate)                       // свой поток, отчёт — в UI после маршалинга:
                {                                 // прогресс держим монотонным на обеих сторонах
                    // Equal or smaller values are dropped, and so is everything that arrives after
                    // completion.
                    if (done || value <= reported)
                        return;
                    reported = value;
                    progress.Report(value);
                }
            };

        var torrent = await creator.CreateAsync(input, token).ConfigureAwait(false);
        // Setting done and reporting 1 under the lock means a late Hashed event can never report
        // after the final value.
        lock (gate)
        {
            done = true;
            progress?.Report(1);
        }
        return torrent.Encode();
    }
}
