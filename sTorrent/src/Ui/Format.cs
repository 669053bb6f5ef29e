using sTorrent.Core;

namespace sTorrent.Ui;

/// <summary>
/// Text of sizes, speeds, times and states as the lists and the details pane show them.
/// </summary>
internal static class Format
{
    public static string Size(long bytes) => ByteSize.Format(bytes);

    /// <summary>Empty at zero, so idle rows stay quiet in the lists.</summary>
    public static string Speed(long bytesPerSecond) => bytesPerSecond > 0 ? SpeedAlways(bytesPerSecond) : "";

    /// <summary>Shows zero too, for the details pane.</summary>
    public static string SpeedAlways(long bytesPerSecond) => Tr.F("{0}/с", Size(bytesPerSecond));

    /// <summary>A percentage from 0 to 100, one decimal.</summary>
    public static string Percent(double percent) => percent.ToString("0.0") + "%";

    public static string Ratio(double ratio) => ratio.ToString("0.000");

    /// <summary>Unknown (no speed) or a year and more is "∞"; nothing left is empty.</summary>
    public static string Eta(TimeSpan? eta) =>
        eta is not { } t || t.TotalDays >= 365 ? "∞" : t <= TimeSpan.Zero ? "" : Duration(t);

    public static string Date(DateTime? date) => date?.ToString("g") ?? "";

    /// <summary>The two largest units, e.g. "2д 5ч", "3мин 10с".</summary>
    public static string Duration(TimeSpan span) =>
        span.TotalDays >= 1 ? Tr.F("{0}д {1}ч", (int)span.TotalDays, span.Hours)
        : span.TotalHours >= 1 ? Tr.F("{0}ч {1}мин", span.Hours, span.Minutes)
        : span.TotalMinutes >= 1 ? Tr.F("{0}мин {1}с", span.Minutes, span.Seconds)
        : Tr.F("{0}с", span.Seconds);

    /// <summary>A speed limit in KB/s; 0 means unlimited.</summary>
    public static string Limit(int kbps) => kbps > 0 ? Tr.F("{0} КБ/с", kbps) : "∞";

    /// <summary>Connected peers, and the swarm size from the trackers in brackets when known (not -1).</summary>
    public static string PeerCount(int connected, int swarm) => swarm < 0 ? connected.ToString() : $"{connected} ({swarm})";

    public static string Status(TorrentItem item) => item.StatusText;

    public static string Priority(MonoTorrent.Priority priority) => priority switch
    {
        MonoTorrent.Priority.DoNotDownload => Tr.T("Не загружать"),
        < MonoTorrent.Priority.Normal => Tr.T("Низкий"),
        MonoTorrent.Priority.Normal => Tr.T("Обычный"),
        _ => Tr.T("Высокий"),
    };
}
