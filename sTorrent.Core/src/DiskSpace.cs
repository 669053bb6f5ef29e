using MonoTorrent;
using MonoTorrent.Client;

namespace sTorrent.Core;

/// <summary>Free space and the bytes a torrent still has to write.</summary>
public static class DiskSpace
{
    /// <summary>Free bytes on the drive of the path, or of its nearest existing parent; null when unknown.</summary>
    public static long? FreeBytes(string path)
    {
        try
        {
            string? folder = Path.GetFullPath(path);
            while (folder != null && !Directory.Exists(folder))
                folder = Path.GetDirectoryName(folder);
            if (folder == null)
                return null;
            // The drive whose root is the longest prefix of the folder holds it.
            return DriveInfo.GetDrives()
                .Where(d => d.IsReady && folder.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault()?.AvailableFreeSpace;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>For each file of the torrent, the bytes already in place in the folder.</summary>
    public static long[] ExistingBytes(Torrent torrent, string folder)
    {
        // Several files go into a folder named after the torrent, a single file straight into the folder.
        string root = torrent.Files.Count > 1 ? Path.Combine(folder, TorrentLayout.SafeFolderName(torrent.Name)) : folder;
        return torrent.Files.Select(f => Math.Min(f.Length, SizeOnDisk(Path.Combine(root, f.Path)))).ToArray();
    }

    /// <summary>Bytes the wanted files still need on disk: what is neither on disk nor, after a hash check, known to be there.</summary>
    public static long BytesToWrite(IList<ITorrentManagerFile> files, bool hashChecked) =>
        files.Where(f => f.Priority != Priority.DoNotDownload).Sum(f =>
        {
            long done = hashChecked ? (long)(f.Length * f.BitField.PercentComplete / 100) : 0;
            return Math.Max(0, f.Length - Math.Max(done, SizeOnDisk(f.FullPath)));
        });

    private static long SizeOnDisk(string path)
    {
        var file = new FileInfo(path);
        return file.Exists ? file.Length : 0;
    }
}
