using System.Reflection;

namespace sTorrent.Updates;

/// <summary>The running application's own version, taken from its assembly.</summary>
internal static class AppVersion
{
    /// <summary>
    /// Falls back to "0.0.0" without the attribute, so any published version compares as newer.
    /// </summary>
    private static readonly string Informational =
        typeof(AppVersion).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "0.0.0";

    /// <summary>Full semantic version without the build-metadata suffix.</summary>
    public static string Short => Informational.Split('+')[0];

    public static string Full
    {
        get
        {
            var parts = Informational.Split('+');
            // For example "1.4.2+9f3c2ab71d" becomes "1.4.2 (9f3c2ab)"; a version without '+' is
            // returned unchanged.
            return parts is [{ } version, { } metadata, ..]
                ? $"{version} ({metadata[..Math.Min(7, metadata.Length)]})"
                : Informational;
        }
    }
}
