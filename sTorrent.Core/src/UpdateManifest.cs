/*
 * Turns the raw bytes of a release manifest into an object and checks its version, installer name,
 * checksum and size. Any malformed or empty JSON, and any field that fails a check, ends in
 * InvalidDataException with a translated message.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace sTorrent.Core;

/// <summary>
/// Release description (latest.json). The signature covers its bytes.
/// </summary>
public sealed partial class UpdateManifest
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = "";

    [JsonPropertyName("file")]
    public string File { get; set; } = "";

    [JsonPropertyName("sha256")]
    public string Sha256 { get; set; } = "";

    [JsonPropertyName("size")]
    public long Size { get; set; }

    [JsonPropertyName("notes")]
    public string Notes { get; set; } = "";

    [JsonPropertyName("date")]
    public string Date { get; set; } = "";

    public static UpdateManifest Parse(ReadOnlySpan<byte> json)
    {
        UpdateManifest? manifest;
        try
        {
            // Default serializer options apply, so property names must match the JsonPropertyName
            // attributes exactly, including case.
            manifest = JsonSerializer.Deserialize<UpdateManifest>(json);
        }
        catch (JsonException)
        {
            throw new InvalidDataException(Translation.Translate("описание выпуска на сервере повреждено"));
        }

        // A JSON literal null deserializes without an exception and lands here.
        if (manifest is null)
            throw new InvalidDataException(Translation.Translate("пустое описание выпуска"));

        if (string.IsNullOrWhiteSpace(manifest.Version) || !SemVer.IsValid(manifest.Version))
            throw new InvalidDataException(Translation.Translate("в описании выпуска нет версии"));

        // The installer file name comes from the manifest: only flat names,
        // without path separators or command-line metacharacters.
        if (!IsValidFileName(manifest.File))
            throw new InvalidDataException(Translation.Translate("в описании выпуска недопустимое имя файла"));

        if (!IsValidSha256(manifest.Sha256))
            throw new InvalidDataException(Translation.Translate("в описании выпуска нет контрольной суммы установщика"));

        // A missing "size" keeps the default 0, so it is rejected here too.
        if (manifest.Size <= 0)
            throw new InvalidDataException(Translation.Translate("в описании выпуска нет размера установщика"));

        return manifest;
    }

    /// <summary>
    /// The pattern allows dots, so "a..exe" would match. The extra check rejects any double dot,
    /// while "setup-1.2.exe" passes.
    /// </summary>
    public static bool IsValidFileName(string? file) =>
        file is not null && FileNamePattern().IsMatch(file) && !file.Contains("..", StringComparison.Ordinal);

    /// <summary>
    /// Exactly 64 hex characters, in either case, which is the hex form of a 32-byte SHA-256
    /// digest.
    /// </summary>
    public static bool IsValidSha256(string? sha256) =>
        sha256 is { Length: 64 } && sha256.All(Uri.IsHexDigit);

    /// <summary>
    /// The pattern is anchored and case-sensitive, so "Setup.EXE" is rejected.
    /// </summary>
    private static readonly Regex FileNameRegex = new(@"^[A-Za-z0-9._-]+\.exe$");
    private static Regex FileNamePattern() => FileNameRegex;
}
