namespace sTorrent.Core;

/// <summary>
/// Public keys trusted for release signatures. The private key is kept outside
/// the program. A list allows a key to be replaced by a new one.
/// </summary>
public static class UpdateKeys
{
    /// <summary>
    /// KeyId must equal the "keyId" of the signature file exactly. Keeping an old key here keeps
    /// its signatures valid.
    /// </summary>
    public static IReadOnlyList<TrustedKey> Trusted { get; } =
    [
        new TrustedKey(
            KeyId: "2026-09",
            // ECDSA P-256, SubjectPublicKeyInfo in base64.
            PublicKey: "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEWd8N/8Gs5j7PLxtBzDXh6/OEHUNRBU+RryntlqJ+xqGU/GbUeasF5wduv09Mqv5tMIC41/1zE6WThOEzc3hceQ=="),
    ];
}
