using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MonoTorrent.Client;

namespace sTorrent.Core;

/// <summary>Представление пиров: имя клиента из пиринг-ID, маскировка ключей в URL трекера, тип соединения.</summary>
public static partial class PeerDisplay
{
    /// <summary>Пиринг-ID BitTorrent: ASCII-префикс -XXYYYY- кодирует клиент и версию.</summary>
    private static readonly Dictionary<string, string> Clients = new()
    {
        ["UT"] = "µTorrent", ["UW"] = "µTorrent Web", ["UM"] = "µTorrent Mac", ["UL"] = "µTorrent Linux",
        ["BT"] = "BitTorrent", ["BW"] = "BitTorrent Web",
        ["qB"] = "qBittorrent", ["TR"] = "Transmission", ["DE"] = "Deluge", ["BI"] = "BiglyBT",
        ["AZ"] = "Vuze", ["lt"] = "libtorrent", ["LT"] = "libtorrent", ["FD"] = "Free Download Manager",
        ["FW"] = "FrostWire", ["MO"] = "MonoTorrent", ["KT"] = "KTorrent", ["PI"] = "PicoTorrent",
        ["TL"] = "Tribler", ["WW"] = "WebTorrent", ["WD"] = "WebTorrent Desktop",
        ["XL"] = "Xunlei", ["SD"] = "Thunder", ["BC"] = "BitComet", ["FL"] = "Flud",
        ["LW"] = "LimeWire", ["TT"] = "TuoTu", ["ZO"] = "Zona", ["AG"] = "Ares", ["HL"] = "Halite", ["TS"] = "TorrentStorm",
    };

    /// <summary>
    /// Tries the "-XXYYYY-" form first, then the Mainline form, then any long enough printable
    /// prefix, and only then the caller's fallback.
    /// </summary>
    public static string ClientName(ReadOnlySpan<byte> peerId, string fallback)
    {
        if (peerId.Length >= 8 && peerId[0] == '-' && peerId[7] == '-')
        {
            var code = System.Text.Encoding.ASCII.GetString(peerId.Slice(1, 2));
            var version = System.Text.Encoding.ASCII.GetString(peerId.Slice(3, 4));
            // An unknown two-letter code is shown as it is rather than dropped.
            var client = Clients.GetValueOrDefault(code, code);
            // Первые три символа версии: цифра — её значение, буква — 10 и дальше (A=10, B=11, …).
            var digits = version.Take(3).Select(c => char.IsDigit(c) ? c - '0'
                : char.IsLetter(c) ? char.ToUpperInvariant(c) - 'A' + 10 : -1).ToList();
            // Only the first three version characters are used. If any of them is not a digit or
            // letter, the version is left out. Example: "-qB4650-" gives "qBittorrent 4.6.5".
            return digits.Any(p => p < 0) ? client : $"{client} {string.Join('.', digits)}";
        }
        // Пиринг-ID в стиле Mainline: "<Клиент><Мажор>-<Минор>-<Патч>--".
        var printable = PrintablePrefix(peerId);
        var m = MainlineId().Match(printable);
        if (m.Success)
        {
            // Example: "M7-4-3--" gives "BitTorrent 7.4.3"; any other capital letter is shown as
            // the client name.
            var name = m.Groups[1].Value == "M" ? "BitTorrent" : m.Groups[1].Value;   // "M+версия" у Mainline = мейнстрим BT
            return $"{name} {m.Groups[2].Value}.{m.Groups[3].Value}.{m.Groups[4].Value}";
        }
        // A readable prefix of at least 4 characters, after trimming dashes and spaces, is shown
        // raw.
        if (printable.Trim('-', ' ').Length >= 4) return printable.Trim('-', ' ');
        // Слишком короткий или с непечатными символами fallback не показываем — вместо него «Неизвестный».
        var clean = fallback.Trim();
        // The fallback must be at least 3 characters, all printable ASCII.
        return clean.Length < 3 || !clean.All(c => c is >= (char)32 and <= (char)126)
            ? Translation.Translate("Неизвестный")
            : clean;
    }

    /// <summary>ASCII-префикс пиринг-ID: до первого непечатного байта.</summary>
    private static string PrintablePrefix(ReadOnlySpan<byte> peerId)
    {
        // Stops at the first byte outside 32–126, so binary ID bytes never reach the regex or the
        // screen.
        var i = 0;
        while (i < peerId.Length && peerId[i] is >= 32 and <= 126) i++;
        return System.Text.Encoding.ASCII.GetString(peerId[..i]);
    }

    private static readonly Regex MainlineIdRegex = new(@"^([A-Z])(\d{1,2})-(\d{1,2})-(\d{1,2})-");
    private static Regex MainlineId() => MainlineIdRegex;

    /// <summary>Приватные ключи в tracker-URL (passkey/uk/key/…) — они дают почту/аккаунт на трекере.</summary>
    private static readonly Regex SecretParameterRegex = new(@"(?<=[?&](pk|passkey|uk|key|auth|authkey|secure|token)=)[^&]+", RegexOptions.IgnoreCase);
    private static Regex SecretParameter() => SecretParameterRegex;

    /// <summary>Ключ в пути (rutracker: …/&lt;32-hex&gt;/announce).</summary>
    private static readonly Regex SecretPathKeyRegex = new(@"/[0-9a-f]{32}(?=/announce)", RegexOptions.IgnoreCase);
    private static Regex SecretPathKey() => SecretPathKeyRegex;

    /// <summary>URL трекера с замаскированным ключом — для вывода на экран и в лог. Сам ключ в торренте остаётся.</summary>
    public static string MaskTracker(string url)
    {
        // Only the value up to the next '&' is replaced; the parameter name stays visible.
        // Example: "?passkey=abc&x=1" becomes "?passkey=•••&x=1".
        url = SecretParameter().Replace(url, "•••");
        // Matches exactly 32 hex characters directly before "/announce"; other path segments are
        // kept.
        return SecretPathKey().Replace(url, "/•••");
    }

    /// <summary>
    /// Looked up once. If the property is absent, this is null and IsUtp always returns false.
    /// </summary>
    private static readonly PropertyInfo? PeerConnectionProperty =
        typeof(MonoTorrent.Client.PeerId).GetProperty("Connection",
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>Peer connected over uTP (BEP 29). MonoTorrent doesn't expose this; the protocol class name is the only signal.</summary>
    public static bool IsUtp(PeerId peer)
    {
        // Any failure reading the connection reports "not uTP" instead of throwing.
        try { return PeerConnectionProperty?.GetValue(peer)?.GetType().Name == "UtpPeerConnection"; }
        catch (System.Exception) { return false; }
    }
}
