using System;
using System.Text.RegularExpressions;

namespace sTorrent.Core;

/// <summary>
/// Сравнение версий: MAJOR.MINOR.PATCH и предрелизный суффикс;
/// суффиксы сравниваются как строки без учёта регистра. Build-метаданные (+...) отбрасываются.
/// </summary>
public static class SemVer
{
    /// <summary>candidate новее current?</summary>
    public static bool IsNewer(string candidate, string current) => Compare(candidate, current) > 0;

    /// <summary>Корректна ли строка как SemVer.</summary>
    public static bool IsValid(string version) => Regex.IsMatch(version, @"^\d+\.\d+\.\d+(-[0-9A-Za-z.-]+)?$");

    /// <summary>
    /// Numeric core first, then the pre-release suffix.
    /// </summary>
    public static int Compare(string a, string b)
    {
        var (va, pa) = Split(a);
        var (vb, pb) = Split(b);
        var coreOrder = va.CompareTo(vb);
        if (coreOrder != 0) return coreOrder;
        // Без предрелизного суффикса считается полным (правило SemVer: 1.2.3 > 1.2.3-beta).
        if (pa.Length == 0 && pb.Length == 0) return 0;
        if (pa.Length == 0) return 1;
        if (pb.Length == 0) return -1;
        // Suffixes compare character by character, so "beta.10" sorts before "beta.2".
        return string.Compare(pa, pb, StringComparison.OrdinalIgnoreCase);
    }

    private static (System.Version Core, string Pre) Split(string version)
    {
        // Leading v/V and build metadata after '+' are dropped before parsing.
        var s = version.Trim().TrimStart('v', 'V').Split('+')[0];
        // Splits at the first '-' only. Example: "1.2.3-rc-1" gives suffix "rc-1".
        var parts = s.Split('-', 2);
        // An unparsable core counts as 0.0.0.
        var core = System.Version.TryParse(parts[0], out var parsed) ? parsed : new System.Version(0, 0);
        // A missing patch becomes 0, so "1.2" equals "1.2.0".
        core = new System.Version(core.Major, core.Minor, Math.Max(0, core.Build));
        return (core, parts.Length > 1 ? parts[1] : "");
    }
}
