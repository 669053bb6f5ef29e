using System.Security.Cryptography;

namespace sTorrent.Core;

/// <summary>net48 has no signature-format choice: its ECDsa signs and verifies in the fixed r||s form.</summary>
internal enum DSASignatureFormat { IeeeP1363FixedFieldConcatenation }

/// <summary>
/// The ECDsa calls UpdateSignature makes, in their net48 form. Only P-256 keys in
/// SubjectPublicKeyInfo form are read and written: the one kind the update check uses.
/// </summary>
internal static class EcdsaNet48
{
    // SEQUENCE { SEQUENCE { id-ecPublicKey, prime256v1 }, BIT STRING } up to the point.
    private static readonly byte[] P256Prefix = Convert.FromHexString("3059301306072A8648CE3D020106082A8648CE3D030107034200");

    public static byte[] SignData(this ECDsa key, ReadOnlySpan<byte> data, HashAlgorithmName hash, DSASignatureFormat _) =>
        key.SignData(data.ToArray(), hash);

    public static bool VerifyData(this ECDsa key, ReadOnlySpan<byte> data, ReadOnlySpan<byte> signature, HashAlgorithmName hash, DSASignatureFormat _) =>
        key.VerifyData(data.ToArray(), signature.ToArray(), hash);

    public static byte[] ExportSubjectPublicKeyInfo(this ECDsa key)
    {
        ECParameters p = key.ExportParameters(false);
        return [.. P256Prefix, 0x04, .. p.Q.X!, .. p.Q.Y!];
    }

    public static void ImportSubjectPublicKeyInfo(this ECDsa key, ReadOnlySpan<byte> info, out int read)
    {
        // An uncompressed point (0x04, X, Y) follows the prefix.
        if (info.Length < P256Prefix.Length + 65 || !info[..P256Prefix.Length].SequenceEqual(P256Prefix) || info[P256Prefix.Length] != 0x04)
            throw new CryptographicException("not a P-256 SubjectPublicKeyInfo");
        var point = info.Slice(P256Prefix.Length + 1, 64);
        key.ImportParameters(new ECParameters
        {
            Curve = ECCurve.NamedCurves.nistP256,
            Q = new ECPoint { X = point[..32].ToArray(), Y = point[32..].ToArray() },
        });
        read = P256Prefix.Length + 65;
    }
}
