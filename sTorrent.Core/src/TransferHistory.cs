using System.Text.Json.Serialization;

namespace sTorrent.Core;

/// <summary>
/// Transfer counts by day, kept in a file so they survive restarts.
/// </summary>
public sealed class TransferHistory
{
    public static string FilePath =>
        Path.Combine(AppPaths.DataDirectory, "transfer-history.json");

    /// <summary>Day in "yyyy-MM-dd" -> (downloaded, uploaded), bytes.</summary>
    public Dictionary<string, long[]> Days { get; set; } = new();

    public static TransferHistory Load() =>
        JsonFile.Load<TransferHistory>(FilePath) ?? new TransferHistory();

    public void Save() => JsonFile.Save(FilePath, this);

    public void Add(DateTime time, long downloaded, long uploaded)
    {
        // No entry is created for a call that adds nothing.
        if (downloaded <= 0 && uploaded <= 0) return;

        string key = time.ToString("yyyy-MM-dd");
        if (!Days.TryGetValue(key, out long[]? day))
            Days[key] = day = new long[2];
        // Negative counts are clamped to zero, so a day's totals never decrease.
        day[0] += Math.Max(0, downloaded);
        day[1] += Math.Max(0, uploaded);
    }

    /// <summary>Totals downloaded and uploaded over the last "days" days, today included.</summary>
    public (long Downloaded, long Uploaded) Total(DateTime now, int days)
    {
        long downloaded = 0, uploaded = 0;
        // Zero or negative days count as today only; 7 means today and the six days before.
        for (int i = 0; i < Math.Max(1, days); i++)
        {
            if (Days.TryGetValue(now.Date.AddDays(-i).ToString("yyyy-MM-dd"), out long[]? day))
            {
                downloaded += day[0];
                uploaded += day[1];
            }
        }
        return (downloaded, uploaded);
    }

    /// <summary>Days older than a year are dropped so the file does not grow indefinitely.</summary>
    public void Prune(DateTime now)
    {
        // The keys sort as dates under an ordinal comparison only because of the yyyy-MM-dd
        // format.
        string cutoff = now.Date.AddDays(-366).ToString("yyyy-MM-dd");
        // ToList takes a copy, because removing from Days while enumerating its Keys would throw.
        foreach (string day in Days.Keys.Where(k => string.CompareOrdinal(k, cutoff) < 0).ToList())
            Days.Remove(day);
    }

    public void Reset() => Days.Clear();

    /// <summary>The limit in bytes. GB is read as 1024³, MB as 1024².</summary>
    public static long CapBytes(AppSettings s) =>
        s.TransferCapAmount * (s.TransferCapUnit == TransferCapUnit.GB ? 1024L * 1024 * 1024 : 1024L * 1024);

    /// <summary>Whether the limit has been reached for the chosen direction.
    /// A disabled limit or a zero amount is never reported as exceeded.</summary>
    public bool CapExceeded(AppSettings s, DateTime now)
    {
        if (!s.TransferCapEnabled || s.TransferCapAmount <= 0)
            return false;

        (long downloaded, long uploaded) = Total(now, s.TransferCapPeriodDays);
        // Any type other than Upload or Download counts both directions.
        long counted = s.TransferCapType switch
        {
            TransferCapType.Upload => uploaded,
            TransferCapType.Download => downloaded,
            _ => uploaded + downloaded,
        };
        // Reaching the cap exactly already counts as exceeded.
        return counted >= CapBytes(s);
    }
}
