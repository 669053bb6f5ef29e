using System.Security.Cryptography;

namespace sTorrent.Core;

/// <summary>
/// File holding the private key for release signing. Stored encrypted
/// (PBES2) and readable only with the password.
/// </summary>
public static class SigningKeyFile
{
    /// <summary>
    /// A high iteration count makes every password try, including each Load, slower.
    /// </summary>
    private static readonly PbeParameters Encryption = new(
        PbeEncryptionAlgorithm.Aes256Cbc,
        HashAlgorithmName.SHA256,
        iterationCount: 600_000);

    public static ECDsa Create(string path, ReadOnlySpan<char> password)
    {
        // Checked before a key is generated, so nothing is written.
        if (password.IsEmpty)
            throw new ArgumentException(Translation.Translate("Пароль ключа не может быть пустым."), nameof(password));

        var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        string pem = key.ExportEncryptedPkcs8PrivateKeyPem(password, Encryption);

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        // CreateNew throws if the file exists, so an existing key is never overwritten.
        using var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write);
        using var writer = new StreamWriter(stream);
        writer.Write(pem);
        // The caller owns and disposes the returned key.
        return key;
    }

    public static ECDsa Load(string path, ReadOnlySpan<char> password)
    {
        string pem = File.ReadAllText(path);
        // No curve is given; it comes from the file. P-256 is checked only when signing.
        ECDsa key = ECDsa.Create();
        try
        {
            key.ImportFromEncryptedPem(pem, password);
            return key;
        }
        catch (Exception ex) when (ex is CryptographicException or ArgumentException)
        {
            // A wrong password and a damaged file are reported the same way.
            key.Dispose();
            throw new InvalidDataException(Translation.Translate("Неверный пароль ключа подписи или файл ключа повреждён."), ex);
        }
    }
}
