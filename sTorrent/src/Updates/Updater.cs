using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using sTorrent.Core;
using HttpRequestException = System.Net.Http.HttpRequestException;

namespace sTorrent.Updates;

/// <summary>
/// Checks for a newer release, downloads and verifies its installer, and starts it.
/// </summary>
internal sealed class Updater
{
    private static readonly TimeSpan SignatureRetryDelay = TimeSpan.FromSeconds(10);
    /// <summary>
    /// One shared client for the whole process; the 30-second timeout covers each entire request,
    /// including the download stream.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>Where the manifest, its signature and the installer are published.</summary>
    public const string DefaultUrl = "https://update-host.example/update";

    /// <summary>Overrides <see cref="DefaultUrl"/>, for testing against a local build.</summary>
    public static string Url
    {
        get
        {
            var overridden = Environment.GetEnvironmentVariable("STORRENT_UPDATE_URL");
            // Trailing separators are trimmed so both "{Url}/file" and Path.Combine yield a single
            // separator.
            return (overridden is { Length: > 0 } ? overridden : DefaultUrl).TrimEnd('/', '\\');
        }
    }

    /// <summary>
    /// A local folder given through the override is read directly and skips HTTP.
    /// </summary>
    private static bool IsLocalSource => Directory.Exists(Url);

    private static string AppDirectory => AppContext.BaseDirectory;

    /// <summary>Whether this copy was installed from the setup rather than run as a bare executable.</summary>
    public bool IsInstalled => File.Exists(Path.Combine(AppDirectory, "unins000.exe"));

    // /ALLUSERS reinstalls for everyone, which fails for a per-user install that has no
    // administrator rights; /CURRENTUSER would move a machine-wide install out of Program Files.
    private static bool IsInstalledForAllUsers =>
        !AppDirectory.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringComparison.OrdinalIgnoreCase)
        && !AppDirectory.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), StringComparison.OrdinalIgnoreCase);

    /// <exception cref="UpdateSignatureException">The published manifest could not be verified twice in a row.</exception>
    public async Task<UpdateInfo?> CheckAsync()
    {
        if (!IsInstalled)
        {
            // When running from a working copy, don't suggest overwriting it with the release build.
            return null;
        }

        var (manifestBytes, sig) = await FetchManifestAsync();
        var verification = UpdateSignature.Verify(manifestBytes, sig, UpdateKeys.Trusted);
        if (!verification.Ok)
        {
            // The manifest and its signature are published as separate files, so a check can
            // land in between and read a fresh manifest next to a stale signature. Retrying the
            // pair once separates that from a real tampering.
            await Task.Delay(SignatureRetryDelay);
            (manifestBytes, sig) = await FetchManifestAsync();
            verification = UpdateSignature.Verify(manifestBytes, sig, UpdateKeys.Trusted);
            if (!verification.Ok)
                throw new UpdateSignatureException(verification.Reason);
        }

        var manifest = UpdateManifest.Parse(manifestBytes);
        // The signature covers the raw bytes, so parsing happens only after verification succeeds.
        return SemVer.IsNewer(manifest.Version, AppVersion.Short) ? new(manifest) : null;
    }

    private static async Task<(byte[] Manifest, string? Sig)> FetchManifestAsync()
    {
        if (IsLocalSource)
        {
            var manifest = await File.ReadAllBytesAsync(Path.Combine(Url, "latest.json"));
            var sigFile = Path.Combine(Url, "latest.json.sig");
            var sig = File.Exists(sigFile)
                ? UpdateSignature.DecodeSignatureFile(await File.ReadAllBytesAsync(sigFile))
                : null;
            return (manifest, sig);
        }

        // The manifest is fetched before the signature; a missing signature file returns null and
        // is left to UpdateSignature.Verify to reject.
        var manifestBytes = await Http.GetByteArrayAsync($"{Url}/latest.json");
        try
        {
            var sigBytes = await Http.GetByteArrayAsync($"{Url}/latest.json.sig");
            return (manifestBytes, UpdateSignature.DecodeSignatureFile(sigBytes));
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // Other HTTP failures on the signature propagate and Describe reports them as the
            // server being unreachable.
            return (manifestBytes, null);
        }
    }

    /// <param name="token">Cancels the download, e.g. when the user logs off mid-way.</param>
    /// <exception cref="InvalidDataException">The downloaded installer does not match the manifest.</exception>
    public async Task DownloadAsync(UpdateInfo update, Action<int> progress,
        CancellationToken token = default)
    {
        // A previous download may still hold the file open for an install that will never run.
        update.Hold?.Dispose();
        // Cleared before the download so a failure below leaves no stale path that ApplyAfterExit
        // would accept.
        update.Hold = null;
        update.LocalPath = null;

        // A fixed, known directory keeps at most one downloaded installer rather than one per release.
        var dir = Path.Combine(Path.GetTempPath(), "sTorrent-update");
        Directory.CreateDirectory(dir);
        // update.File comes from the signed manifest and names the file inside the fixed folder.
        var target = Path.Combine(dir, update.File);

        var url = IsLocalSource ? Path.Combine(Url, update.File) : $"{Url}/{update.File}";

        var tooLarge = Tr.T("установщик на сервере больше, чем указано в описании выпуска");

        // File.Create truncates any earlier installer of the same name; if it is still held open
        // elsewhere this throws IOException.
        using (var output = File.Create(target))
        {
            HttpResponseMessage? response = null;
            Stream input;
            if (IsLocalSource)
            {
                input = File.OpenRead(url);
            }
            else
            {
                response = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);
                try
                {
                    response.EnsureSuccessStatusCode();
                    // An announced size above the manifest fails before any byte is written; a
                    // smaller one is let through, since the hash check catches it.
                    if (response.Content.Headers.ContentLength is { } asked && asked > update.Size)
                        throw new InvalidDataException(tooLarge);
                    input = await response.Content.ReadAsStreamAsync(token);
                }
                catch
                {
                    // The finally below is not reached yet, so the response is released here.
                    response.Dispose();
                    throw;
                }
            }
            try
            {
                var buffer = new byte[81920];
                long done = 0;
                var lastPercent = -1;
                int read;
                while ((read = await input.ReadAsync(buffer, token)) > 0)
                {
                    done += read;
                    // ContentLength can be absent or wrong (chunked transfer, wrong headers from
                    // a mirror), so the real length is still checked against the manifest while
                    // streaming — otherwise an oversized download only fails after being written out.
                    if (done > update.Size)
                        throw new InvalidDataException(tooLarge);
                    await output.WriteAsync(buffer.AsMemory(0, read), token);
                    // Assumes Size is above zero, otherwise this divides by zero. For example 40
                    // MB of 80 MB gives 50, and progress fires only when the integer percent
                    // changes.
                    if ((int)(done * 100 / update.Size) is var percent && percent != lastPercent)
                        progress(lastPercent = percent);
                }
            }
            finally
            {
                await input.DisposeAsync();
                response?.Dispose();
            }
        }

        // The file is held open until the installer starts, so it cannot be swapped after
        // it was verified.
        var hold = new FileStream(target, FileMode.Open, FileAccess.Read, FileShare.Read);
        bool matches;
        try
        {
            matches = await HashMatchesAsync(hold, update.Sha256, token);
        }
        catch
        {
            // A cancelled or failed read leaves no update to hand the file to.
            await hold.DisposeAsync();
            throw;
        }
        if (!matches)
        {
            await hold.DisposeAsync();
            // The corrupt file is removed so it cannot be picked up later.
            File.Delete(target);
            throw new InvalidDataException(Tr.T("контрольная сумма скачанного установщика не совпадает — файл повреждён или подменён"));
        }

        update.Hold = hold;
        update.LocalPath = target;
    }

    private static async Task<bool> HashMatchesAsync(FileStream stream, string sha256,
        CancellationToken token = default)
    {
        stream.Position = 0;
        var hash = await SHA256.HashDataAsync(stream, token);
        // ToHexString gives uppercase letters, so the manifest hash may be written in either case.
        return Convert.ToHexString(hash).Equals(sha256, StringComparison.OrdinalIgnoreCase);
    }

    private static bool HashMatches(FileStream stream, string sha256)
    {
        // Rewinds the held stream; the hash read earlier left it at the end.
        stream.Position = 0;
        var hash = SHA256.HashData(stream);
        return Convert.ToHexString(hash).Equals(sha256, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Starts the installer and returns immediately; the caller closes the application so the
    /// installer can replace it and, with <paramref name="restart"/> set, relaunch it.
    /// </summary>
    public void ApplyAfterExit(UpdateInfo update, bool restart)
    {
        if (update.LocalPath is not { } path || update.Hold is not { } installer)
            throw new InvalidOperationException(Tr.T("Установщик обновления не скачан."));

        // Re-hash right before running: the file was verified when it was downloaded,
        // possibly long ago.
        if (!HashMatches(installer, update.Sha256))
            throw new InvalidDataException(Tr.T("контрольная сумма скачанного установщика не совпадает — файл повреждён или подменён"));

        var log = Path.Combine(Path.GetTempPath(), "sTorrent-update.log");
        // /UPDATE marks the run as an update; /RESTART is added only when the user asked for a
        // relaunch.
        var args = $"/VERYSILENT /SUPPRESSMSGBOXES /NORESTART /UPDATE{(restart ? " /RESTART" : "")} {(IsInstalledForAllUsers ? "/ALLUSERS" : "/CURRENTUSER")} /LOG=\"{log}\"";
        Log.Info(Tr.F("Обновление до {0}: запуск установщика {1} {2}", update.Version, path, args));
        // Hold is left open on purpose: it shares read access so the installer can start, and it
        // keeps the file unchanged until this process exits.
        _ = Process.Start(new ProcessStartInfo(path, args) { UseShellExecute = true });
    }

    public static string Describe(Exception ex) => ex switch
    {
        UpdateSignatureException => Tr.T("описание обновления не прошло проверку подписи (") + ex.Message + ")",
        HttpRequestException { StatusCode: HttpStatusCode.NotFound } => Tr.T("на сервере обновлений ещё нет выпусков"),
        HttpRequestException => Tr.T("сервер обновлений недоступен (") + ex.Message + ")",
        TaskCanceledException => Tr.T("сервер обновлений не ответил вовремя"),
        FileNotFoundException or DirectoryNotFoundException => Tr.T("в папке обновлений нет latest.json"),
        _ => ex.Message,
    };
}
