using System.Security.Cryptography;
using System.Text.Json;

namespace sTorrent.Core;

/// <summary>A trusted public key and its identifier.</summary>
public sealed record TrustedKey(string KeyId, string PublicKey);

/// <summary>Result of a signature check.</summary>
public readonly record struct SignatureCheck(bool Ok, string Reason)
{
    public static SignatureCheck Valid => new(true, "");
    /// <summary>
    /// On success Reason is empty.
    /// </summary>
    public static SignatureCheck Fail(string reason) => new(false, reason);
}

/// <summary>
/// Signature of the release manifest. The private EC key is not part of the
/// program; installations only verify.
/// 
/// The manifest itself is signed, not just the installer, so that a replaced
/// manifest cannot point to a different installer or checksum.
/// 
/// ECDSA P-256 gives a 64-byte signature and needs only
/// System.Security.Cryptography.
/// </summary>
public static class UpdateSignature
{
    /// <summary>
    /// Written into signature files and compared exactly; changing it would reject all existing
    /// signatures.
    /// </summary>
    public const string Algorithm = "ECDSA-P256-SHA256";
    public const string ManifestName = "latest.json";
    public const string SignatureName = "latest.json.sig";

    /// <summary>
    /// Fixed r||s instead of DER, so every signature is exactly 64 bytes. Signing and verifying
    /// must use the same format.
    /// </summary>
    private const DSASignatureFormat Format = DSASignatureFormat.IeeeP1363FixedFieldConcatenation;
    private const int SignatureLength = 64;      // P-256: r and s, 32 bytes each
    private const string P256Oid = "1.2.840.10045.3.1.7";

    private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };

    /// <summary>Signs the manifest and returns the signature file contents.</summary>
    public static string Sign(ReadOnlySpan<byte> manifest, ECDsa key, string keyId)
    {
        if (!IsP256(key))
            throw new ArgumentException(Translation.Translate("Ключ подписи должен быть ECDSA P-256."), nameof(key));

        // The hash covers these exact bytes; verification must be given the same bytes, not a
        // re-serialized manifest.
        byte[] signature = key.SignData(manifest, HashAlgorithmName.SHA256, Format);

        return JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["keyId"] = keyId,
            ["algorithm"] = Algorithm,
            ["signature"] = Convert.ToBase64String(signature),
        }, WriteOptions);
    }

    /// <summary>
    /// Checks the manifest signature. Only keys from the given trusted list
    /// are used; the key ID in the file only selects one of them.
    /// </summary>
    public static SignatureCheck Verify(ReadOnlySpan<byte> manifest, string? signatureFile, IReadOnlyList<TrustedKey> keys)
    {
        if (string.IsNullOrWhiteSpace(signatureFile))
            return SignatureCheck.Fail(Translation.Translate("нет подписи"));

        string? keyId, algorithm, signatureBase64;
        try
        {
            using JsonDocument doc = JsonDocument.Parse(signatureFile);
            // TryGetProperty throws on a non-object root, so other JSON kinds are rejected first.
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
                return SignatureCheck.Fail(Translation.Translate("файл подписи повреждён"));

            keyId = ReadString(doc.RootElement, "keyId");
            algorithm = ReadString(doc.RootElement, "algorithm");
            signatureBase64 = ReadString(doc.RootElement, "signature");
        }
        catch (JsonException)
        {
            return SignatureCheck.Fail(Translation.Translate("файл подписи повреждён"));
        }

        // A field that is missing or not a JSON string counts as damage.
        if (keyId is null || algorithm is null || signatureBase64 is null)
            return SignatureCheck.Fail(Translation.Translate("файл подписи повреждён"));

        if (algorithm != Algorithm)
            return SignatureCheck.Fail(Translation.Format("неизвестный алгоритм подписи «{0}»", algorithm));

        // The first key with an ordinal match is used; the key ID alone grants no trust.
        TrustedKey? selected = keys.FirstOrDefault(k => string.Equals(k.KeyId, keyId, StringComparison.Ordinal));
        if (selected is null)
            return SignatureCheck.Fail(Translation.Format("подписано неизвестным ключом «{0}»", keyId));

        // Room for one byte more than a signature; anything but exactly
        // 64 decoded bytes is rejected.
        var sigBytes = new byte[SignatureLength + 1];
        if (!Convert.TryFromBase64String(signatureBase64, sigBytes, out int sigWritten)
            || sigWritten != SignatureLength)
            return SignatureCheck.Fail(Translation.Translate("файл подписи повреждён"));

        try
        {
            using ECDsa ecdsa = ImportPublicKey(selected.PublicKey);
            // Only the 64 decoded bytes are passed; the spare byte is never used.
            return ecdsa.VerifyData(manifest, sigBytes.AsSpan(0, SignatureLength), HashAlgorithmName.SHA256, Format)
                ? SignatureCheck.Valid
                : SignatureCheck.Fail(Translation.Translate("подпись не совпадает"));
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException or ArgumentException)
        {
            // Also covers a trusted key that is not valid base64 or not on P-256.
            return SignatureCheck.Fail(Translation.Format("ключ «{0}» повреждён", keyId));
        }
    }

    /// <summary>Public key as SubjectPublicKeyInfo (base64).</summary>
    public static string ExportPublicKey(ECDsa key) =>
        Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());

    private static ECDsa ImportPublicKey(string base64)
    {
        var ecdsa = ECDsa.Create();
        try
        {
            ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(base64), out _);
            // A key on another curve is rejected even if it parses.
            if (!IsP256(ecdsa))
                throw new CryptographicException("not P-256");
            return ecdsa;
        }
        catch
        {
            ecdsa.Dispose();
            throw;
        }
    }

    private static bool IsP256(ECDsa key)
    {
        if (key.KeySize != 256)
            return false;
        ECParameters p = key.ExportParameters(false);
        // An explicit curve has no OID and is not accepted.
        return p.Curve.Oid?.Value == P256Oid;
    }

    private static string? ReadString(JsonElement obj, string name) =>
        obj.TryGetProperty(name, out JsonElement el) && el.ValueKind == JsonValueKind.String
            ? el.GetString() : null;

    /// <summary>
    /// Decodes the signature file bytes to text. A leading byte-order mark
    /// is removed.
    /// </summary>
    public static string DecodeSignatureFile(byte[] bytes) =>
        new System.Text.UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
}
