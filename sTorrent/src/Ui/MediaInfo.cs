using System.Text.RegularExpressions;

namespace sTorrent.Ui;

/// <summary>
/// Episode, format and video codec read from a release name, for the list columns. "" when the
/// name has none.
/// </summary>
internal static class MediaInfo
{
    private static readonly Regex EpisodePattern = Word(@"s(\d{1,2})(?:[ ._-]?e(\d{1,3}))?");

    // Each token with the name it is shown under.
    private static readonly (Regex, string)[] Resolutions =
        Words(("2160p|4k|uhd", "2160p"), ("1080p", "1080p"), ("1080i", "1080i"), ("720p", "720p"), ("576p", "576p"), ("480p", "480p"));
    private static readonly (Regex, string)[] Sources =
        Words(("bd-?remux|remux", "Remux"), ("blu-?ray|bdrip", "BluRay"), ("web-?dl", "WEB-DL"), ("web-?rip", "WEBRip"),
              ("hdtv", "HDTV"), ("hdrip", "HDRip"), ("dvdrip", "DVDRip"));
    private static readonly (Regex, string)[] Codecs =
        Words(("x264", "x264"), ("x265", "x265"), (@"h\.?264|avc", "H.264"), (@"h\.?265|hevc", "HEVC"), ("xvid", "XviD"), ("av1", "AV1"));

    /// <summary>"S01E02", or "S01" for a whole season.</summary>
    public static string Episode(string name)
    {
        var m = EpisodePattern.Match(name);
        if (!m.Success) return "";
        var season = "S" + int.Parse(m.Groups[1].Value).ToString("00");
        return m.Groups[2].Success ? season + "E" + int.Parse(m.Groups[2].Value).ToString("00") : season;
    }

    /// <summary>Resolution and source, e.g. "1080p WEB-DL".</summary>
    public static string Format(string name) => (First(Resolutions, name) + " " + First(Sources, name)).Trim();

    public static string VideoCodec(string name) => First(Codecs, name);

    private static string First((Regex Pattern, string Name)[] tokens, string name) =>
        tokens.FirstOrDefault(t => t.Pattern.IsMatch(name)).Name ?? "";

    // A token stands between separators (. _ - space brackets), so "x264" matches in "Show.x264-GRP".
    private static Regex Word(string pattern) =>
        new($"(?<![a-z0-9])(?:{pattern})(?![a-z0-9])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private static (Regex, string)[] Words(params (string Pattern, string Name)[] tokens) =>
        tokens.Select(t => (Word(t.Pattern), t.Name)).ToArray();
}
