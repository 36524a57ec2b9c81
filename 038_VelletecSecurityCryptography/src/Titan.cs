using System.Security.Cryptography;
using System.Text;

namespace Velletec.Security.Cryptography;

/// <summary>
/// Decrypts the secrets that are stored encrypted (e.g. client secrets in the meta service).
/// A Titan text is Base64 of a 16-byte IV followed by the AES-256-CBC (PKCS7) cipher text of the
/// UTF-8 secret. The key is the SHA-256 of the installation's Titan pass phrase, read from the
/// environment variable <see cref="KeyVariable"/>, so no key is held in code or configuration.
/// </summary>
public static class Titan
{
    /// <summary>
    /// The environment variable that holds the Titan pass phrase.
    /// </summary>
    public const string KeyVariable = "VELLETEC_TITAN_KEY";

    /// <summary>
    /// Returns the clear text of <paramref name="encrypted"/>. Throws
    /// <see cref="InvalidOperationException"/> when no pass phrase is set, and
    /// <see cref="FormatException"/> or <see cref="CryptographicException"/> when the text was not
    /// made with this installation's key.
    /// </summary>
    public static string Decrypt(string encrypted)
    {
        ArgumentNullException.ThrowIfNull(encrypted);

        var passPhrase = Environment.GetEnvironmentVariable(KeyVariable);
        if (string.IsNullOrEmpty(passPhrase))
        {
            throw new InvalidOperationException($"No Titan key: set the environment variable {KeyVariable}.");
        }

        var data = Convert.FromBase64String(encrypted);
        if (data.Length <= 16)
        {
            throw new FormatException("The text is not a Titan encrypted value.");
        }

        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(passPhrase));
        var clear = aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16), PaddingMode.PKCS7);

        return Encoding.UTF8.GetString(clear);
    }
}
