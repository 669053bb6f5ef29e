/*
 * Exposes a parsed manifest's fields read-only, alongside mutable download state: the installer's
 * local path and the stream holding it open.
 */
using sTorrent.Core;

namespace sTorrent.Updates;

internal sealed class UpdateInfo(UpdateManifest manifest)
{
    public string Version => manifest.Version;
    public string File => manifest.File;
    public string Sha256 => manifest.Sha256;
    public long Size => manifest.Size;
    public string Notes => manifest.Notes;

    public string? LocalPath { get; set; }
    public FileStream? Hold { get; set; }
}
