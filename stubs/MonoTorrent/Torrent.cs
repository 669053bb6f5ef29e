// Stand-in for MonoTorrent, written from sTorrent's calls only: .torrent metadata (v1), magnet links, hashes, bitfields.
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using MonoTorrent.BEncoding;

namespace MonoTorrent;

public sealed class TorrentException(string message) : Exception(message);

public enum Priority { DoNotDownload = 0, Low = 2, Normal = 4, High = 8 }

public enum Direction { None, Incoming }

/// <summary>The client a peer runs; no peer ever connects to this stand-in.</summary>
public readonly struct Software
{
    public override string ToString() => "";
}

public interface ITorrentFile
{
    string Path { get; }
    long Length { get; }
}

internal sealed class TorrentFileInfo(string path, long length, long offset, int pieceLength) : ITorrentFile
{
    public string Path { get; } = path;
    public long Length { get; } = length;
    public long Offset { get; } = offset;
    public int StartPiece { get; } = (int)(offset / pieceLength);
    /// <summary>Start - 1 for an empty file, so it covers no piece.</summary>
    public int EndPiece { get; } = length == 0 ? (int)(offset / pieceLength) - 1 : (int)((offset + length - 1) / pieceLength);
}

public sealed class InfoHash : IEquatable<InfoHash>
{
    private readonly byte[] _hash;

    internal InfoHash(byte[] hash) => _hash = hash;

    public string ToHex() => BitConverter.ToString(_hash).Replace("-", "");
    public bool Equals(InfoHash? other) => other != null && _hash.AsSpan().SequenceEqual(other._hash);
    public override bool Equals(object? obj) => Equals(obj as InfoHash);
    public override int GetHashCode() => BitConverter.ToInt32(_hash, 0);
}

/// <summary>Only v1 hashes exist in this stand-in.</summary>
public sealed class InfoHashes(InfoHash v1) : IEquatable<InfoHashes>
{
    public InfoHash V1OrV2 { get; } = v1;

    public bool Equals(InfoHashes? other) => other != null && V1OrV2.Equals(other.V1OrV2);
    public override bool Equals(object? obj) => Equals(obj as InfoHashes);
    public override int GetHashCode() => V1OrV2.GetHashCode();
}

public class ReadOnlyBitField
{
    private protected readonly bool[] Bits;

    private protected ReadOnlyBitField(int length) => Bits = new bool[length];

    public int Length => Bits.Length;
    public bool this[int index] => Bits[index];
    public int TrueCount => Bits.Count(b => b);
    /// <summary>0–100; an empty bitfield lacks nothing, so it counts as complete.</summary>
    public double PercentComplete => Length == 0 ? 100 : 100.0 * TrueCount / Length;
}

public sealed class BitField(int length) : ReadOnlyBitField(length)
{
    public new bool this[int index] { get => Bits[index]; set => Bits[index] = value; }

    public BitField SetAll(bool value)
    {
        for (var i = 0; i < Bits.Length; i++) Bits[i] = value;
        return this;
    }
}

/// <summary>A v1 torrent (BEP 3): files, pieces, trackers and the info hash, read from the metadata.</summary>
public sealed class Torrent
{
    private Torrent() { }

    public string Name { get; private set; } = "";
    public IList<ITorrentFile> Files { get; private set; } = [];
    public InfoHashes InfoHashes { get; private set; } = null!;
    public int PieceCount => PieceHashes.Length / 20;
    public int PieceLength { get; private set; }
    public long Size { get; private set; }
    public string Comment { get; private set; } = "";
    public bool IsPrivate { get; private set; }
    public IList<IList<string>> AnnounceUrls { get; private set; } = [];

    /// <summary>The "pieces" string: 20 SHA-1 bytes per piece.</summary>
    internal byte[] PieceHashes { get; private set; } = [];

    public static bool TryLoad(string path, [NotNullWhen(true)] out Torrent? torrent)
    {
        try
        {
            torrent = Load(File.ReadAllBytes(path));
            return true;
        }
        catch (Exception)
        {
            torrent = null;
            return false;
        }
    }

    public static Torrent Load(ReadOnlySpan<byte> data)
    {
        if (data.Length == 0 || data[0] != 'd')
            throw new TorrentException("A .torrent must hold a bencoded dictionary.");
        // The info hash is taken over the info dictionary's bytes exactly as they appear.
        int infoStart = -1, infoEnd = -1;
        var position = 0;
        var root = BEncodedValue.ReadDictionary(data, ref position, (key, start, end) =>
        {
            if (key.Text == "info") (infoStart, infoEnd) = (start, end);
        });

        if (!root.TryGetValue("info", out var infoValue) || infoValue is not BEncodedDictionary info)
            throw new TorrentException("The torrent has no info dictionary.");
        if (root.TryGetValue("creation date", out var date) && date is not BEncodedNumber)
            throw new TorrentException("The torrent's creation date is not a number.");

        var torrent = new Torrent
        {
            Name = Text(info, "name") ?? throw new TorrentException("The torrent has no name."),
            Comment = Text(root, "comment") ?? "",
            IsPrivate = Number(info, "private") == 1,
        };
        var pieceLength = Number(info, "piece length") ?? 0;
        if (pieceLength is <= 0 or > int.MaxValue)
            throw new TorrentException("The torrent has no valid piece length.");
        torrent.PieceLength = (int)pieceLength;
        if (!info.TryGetValue("pieces", out var pieces) || pieces is not BEncodedString hashes || hashes.Span.Length % 20 != 0)
            throw new TorrentException("The torrent has no valid piece hashes.");
        torrent.PieceHashes = hashes.Span.ToArray();

        var files = new List<ITorrentFile>();
        long offset = 0;
        if (info.TryGetValue("files", out var fileList))
        {
            foreach (var entry in fileList as BEncodedList ?? throw new TorrentException("The torrent's file list is not a list."))
            {
                var file = entry as BEncodedDictionary ?? throw new TorrentException("A file entry is not a dictionary.");
                var length = Number(file, "length") ?? throw new TorrentException("A file has no length.");
                var segments = file.TryGetValue("path", out var p) && p is BEncodedList list && list.Count > 0
                    ? list.Select(s => (s as BEncodedString)?.Text ?? throw new TorrentException("A file path is not text.")).ToList()
                    : throw new TorrentException("A file has no path.");
                files.Add(new TorrentFileInfo(string.Join(Path.DirectorySeparatorChar.ToString(), segments), length, offset, torrent.PieceLength));
                offset += length;
            }
        }
        else if (Number(info, "length") is { } length)
        {
            files.Add(new TorrentFileInfo(torrent.Name, length, 0, torrent.PieceLength));
            offset = length;
        }
        else
        {
            // A torrent whose info dictionary holds only a v2 file tree fails here, while
            // MonoTorrent also loads v2 torrents.
            throw new TorrentException("The torrent has no v1 file list.");
        }
        if (files.Any(f => f.Length < 0) || (offset + pieceLength - 1) / pieceLength != torrent.PieceCount)
            throw new TorrentException("The piece count does not match the file sizes.");
        torrent.Files = files;
        torrent.Size = offset;

        // announce-list (BEP 12) wins over the single announce.
        if (root.TryGetValue("announce-list", out var tiersValue) && tiersValue is BEncodedList tiers)
            foreach (var tier in tiers.OfType<BEncodedList>())
            {
                var urls = tier.OfType<BEncodedString>().Select(u => u.Text).Where(u => u.Length > 0).ToList();
                if (urls.Count > 0) torrent.AnnounceUrls.Add(urls);
            }
        if (torrent.AnnounceUrls.Count == 0 && Text(root, "announce") is { Length: > 0 } announce)
            torrent.AnnounceUrls.Add([announce]);

        using var sha1 = SHA1.Create();
        // Only the SHA-1 v1 hash of the info dictionary is computed, whereas MonoTorrent also
        // computes the SHA-256 v2 hash for v2 and hybrid torrents.
        torrent.InfoHashes = new InfoHashes(new InfoHash(sha1.ComputeHash(data.Slice(infoStart, infoEnd - infoStart).ToArray())));
        return torrent;
    }

    private static string? Text(BEncodedDictionary d, string key) =>
        d.TryGetValue(key, out var v) && v is BEncodedString s ? s.Text : null;

    private static long? Number(BEncodedDictionary d, string key) =>
        d.TryGetValue(key, out var v) && v is BEncodedNumber n ? n.Number : null;
}

/// <summary>A magnet URI (BEP 9): btih in hex or base32, dn, tr, xl.</summary>
public sealed class MagnetLink
{
    internal MagnetLink(InfoHashes infoHashes, string? name, IList<string> announceUrls, long? size) =>
        (InfoHashes, Name, AnnounceUrls, Size) = (infoHashes, name, announceUrls, size);

    public InfoHashes InfoHashes { get; }
    public string? Name { get; }
    public IList<string> AnnounceUrls { get; }
    public long? Size { get; }

    public static bool TryParse(string uri, [NotNullWhen(true)] out MagnetLink? magnetLink)
    {
        try
        {
            magnetLink = Parse(uri);
            return true;
        }
        catch (FormatException)
        {
            magnetLink = null;
            return false;
        }
    }

    public static MagnetLink Parse(string uri)
    {
        const string scheme = "magnet:?";
        if (uri is null || !uri.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            throw new FormatException("Not a magnet link.");

        InfoHash? hash = null;
        string? name = null;
        long? size = null;
        var trackers = new List<string>();
        foreach (var part in uri.Substring(scheme.Length).Split(['&'], StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = part.IndexOf('=');
            if (eq < 0) continue;
            var key = part.Substring(0, eq);
            var value = Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
            switch (key)
            {
                // Only urn:btih is read, so an xt with urn:btmh is ignored and a link that carries
                // only a v2 hash throws below, while MonoTorrent also reads urn:btmh hashes.
                case "xt" when value.StartsWith("urn:btih:", StringComparison.OrdinalIgnoreCase):
                    hash = new InfoHash(DecodeHash(value.Substring(9)));
                    break;
                case "dn":
                    name = value;
                    break;
                case "tr":
                    if (!trackers.Contains(value)) trackers.Add(value);
                    break;
                case "xl":
                    size = long.TryParse(value, out var xl) && xl >= 0 ? xl : throw new FormatException("Invalid xl in magnet link.");
                    break;
            }
        }
        return new MagnetLink(new InfoHashes(hash ?? throw new FormatException("The magnet link has no urn:btih info hash.")), name, trackers, size);
    }

    private static byte[] DecodeHash(string text)
    {
        var bytes = new byte[20];
        if (text.Length == 40)
        {
            for (var i = 0; i < 20; i++)
                bytes[i] = byte.TryParse(text.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out var b)
                    ? b : throw new FormatException("Invalid hex info hash.");
            return bytes;
        }
        if (text.Length == 32)
        {
            // Base32 (RFC 4648): 32 characters of 5 bits each make the 20 bytes.
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
            int buffer = 0, bits = 0, index = 0;
            foreach (var c in text.ToUpperInvariant())
            {
                var v = alphabet.IndexOf(c);
                if (v < 0) throw new FormatException("Invalid base32 info hash.");
                buffer = (buffer << 5) | v;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    bytes[index++] = (byte)(buffer >> bits);
                }
            }
            return bytes;
        }
        throw new FormatException("The info hash must be 40 hex or 32 base32 characters.");
    }
}
