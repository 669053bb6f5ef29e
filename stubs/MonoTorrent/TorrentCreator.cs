// Stand-in for MonoTorrent, written from sTorrent's calls only: creating v1 .torrent files from files on disk.
using System.Security.Cryptography;
using MonoTorrent.BEncoding;

namespace MonoTorrent;

/// <summary>
/// MonoTorrent's TorrentType also names v2 and hybrid layouts. This stub declares only V1Only, and
/// its TorrentCreator constructor ignores the value, so every torrent it makes is v1.
/// </summary>
public enum TorrentType { V1Only }

/// <summary>One file of a new torrent: where it is read from and its path inside the torrent.</summary>
public readonly struct FileMapping(string source, string destination, long length)
{
    public string Source { get; } = source;
    public string Destination { get; } = destination;
    public long Length { get; } = length;
}

public interface ITorrentFileSource
{
    IEnumerable<FileMapping> Files { get; }
    string TorrentName { get; }
}

/// <summary>A file becomes one mapping; a folder gives its files recursively, hidden entries skipped.</summary>
public sealed class TorrentFileSource : ITorrentFileSource
{
    public TorrentFileSource(string path)
    {
        path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        TorrentName = Path.GetFileName(path);
        if (File.Exists(path))
        {
            Files = [new FileMapping(path, TorrentName, new FileInfo(path).Length)];
            return;
        }
        var files = new List<FileMapping>();
        void Walk(DirectoryInfo dir)
        {
            foreach (var entry in dir.EnumerateFileSystemInfos().Where(e => (e.Attributes & FileAttributes.Hidden) == 0))
                if (entry is DirectoryInfo sub) Walk(sub);
                else files.Add(new FileMapping(entry.FullName, entry.FullName.Substring(path.Length + 1), ((FileInfo)entry).Length));
        }
        Walk(new DirectoryInfo(path));
        Files = files.OrderBy(f => f.Destination, StringComparer.Ordinal).ToList();
    }

    public IEnumerable<FileMapping> Files { get; }
    public string TorrentName { get; }
}

public sealed class TorrentCreatorEventArgs(long overallBytesHashed, long overallSize) : EventArgs
{
    public long OverallBytesHashed { get; } = overallBytesHashed;
    public long OverallSize { get; } = overallSize;
}

/// <summary>Builds a v1 torrent: SHA-1 hashes over the files read back to back, in the source's order.</summary>
public sealed class TorrentCreator
{
    /// <summary>Only v1 torrents are made.</summary>
    public TorrentCreator(TorrentType type) { }

    public string? CreatedBy { get; set; }
    public string? Comment { get; set; }
    /// <summary>0 lets the creator pick a power of two from 16 KiB to 16 MiB, about 1500 pieces or fewer.</summary>
    public int PieceLength { get; set; }
    public bool Private { get; set; }
    public List<List<string>> Announces { get; } = [];
    public List<string> GetrightHttpSeeds { get; } = [];

    /// <summary>Raised on the hashing thread after each piece.</summary>
    public event EventHandler<TorrentCreatorEventArgs>? Hashed;

    public Task<BEncodedDictionary> CreateAsync(ITorrentFileSource fileSource, CancellationToken token = default) =>
        Task.Run(() => Create(fileSource, token), token);

    private BEncodedDictionary Create(ITorrentFileSource source, CancellationToken token)
    {
        var files = source.Files.ToList();
        var size = files.Sum(f => f.Length);
        var pieceLength = PieceLength;
        if (pieceLength <= 0)
            for (pieceLength = 16 * 1024; pieceLength < 16 * 1024 * 1024 && size / pieceLength > 1500; pieceLength *= 2) { }

        var info = new BEncodedDictionary
        {
            ["name"] = new BEncodedString(source.TorrentName),
            ["piece length"] = new BEncodedNumber(pieceLength),
            ["pieces"] = new BEncodedString(HashPieces(files, pieceLength, size, token)),
        };
        // A lone file named like the torrent is a single-file torrent; anything else lists its files.
        if (files.Count == 1 && files[0].Destination == source.TorrentName)
            info["length"] = new BEncodedNumber(files[0].Length);
        else
        {
            var list = new BEncodedList();
            foreach (var file in files)
            {
                var path = new BEncodedList();
                foreach (var segment in file.Destination.Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar], StringSplitOptions.RemoveEmptyEntries))
                    path.Add(new BEncodedString(segment));
                list.Add(new BEncodedDictionary { ["length"] = new BEncodedNumber(file.Length), ["path"] = path });
            }
            info["files"] = list;
        }
        if (Private)
            info["private"] = new BEncodedNumber(1);

        var torrent = new BEncodedDictionary
        {
            ["info"] = info,
            ["creation date"] = new BEncodedNumber(DateTimeOffset.UtcNow.ToUnixTimeSeconds()),
        };
        var tiers = Announces.Where(t => t.Count > 0).ToList();
        if (tiers.Count > 0)
        {
            torrent["announce"] = new BEncodedString(tiers[0][0]);
            var announceList = new BEncodedList();
            foreach (var tier in tiers)
            {
                var urls = new BEncodedList();
                foreach (var url in tier) urls.Add(new BEncodedString(url));
                announceList.Add(urls);
            }
            torrent["announce-list"] = announceList;
        }
        if (GetrightHttpSeeds.Count > 0)
        {
            var seeds = new BEncodedList();
            foreach (var url in GetrightHttpSeeds) seeds.Add(new BEncodedString(url));
            torrent["url-list"] = seeds;
        }
        if (!string.IsNullOrEmpty(Comment))
            torrent["comment"] = new BEncodedString(Comment!);
        if (!string.IsNullOrEmpty(CreatedBy))
            torrent["created by"] = new BEncodedString(CreatedBy!);
        return torrent;
    }

    private byte[] HashPieces(List<FileMapping> files, int pieceLength, long size, CancellationToken token)
    {
        using var sha1 = SHA1.Create();
        var hashes = new MemoryStream();
        var buffer = new byte[pieceLength];
        var filled = 0;
        long hashed = 0;

        void Finish()
        {
            token.ThrowIfCancellationRequested();
            var hash = sha1.ComputeHash(buffer, 0, filled);
            hashes.Write(hash, 0, hash.Length);
            hashed += filled;
            filled = 0;
            Hashed?.Invoke(this, new TorrentCreatorEventArgs(hashed, size));
        }

        foreach (var file in files)
        {
            using var stream = new FileStream(file.Source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            for (long left = file.Length; left > 0;)
            {
                var read = stream.Read(buffer, filled, (int)Math.Min(pieceLength - filled, left));
                if (read == 0)
                    throw new IOException($"{file.Source} is shorter than {file.Length} bytes.");
                filled += read;
                left -= read;
                if (filled == pieceLength) Finish();
            }
        }
        if (filled > 0) Finish();
        return hashes.ToArray();
    }
}
