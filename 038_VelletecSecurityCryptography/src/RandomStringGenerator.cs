using System.Security.Cryptography;

namespace Velletec.Security.Cryptography;

/// <summary>
/// Makes random strings of letters and digits from a cryptographic random source.
/// </summary>
public static class RandomStringGenerator
{
    private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>
    /// Returns a string of <paramref name="length"/> random letters and digits.
    /// </summary>
    public static string Generate(int length)
    {
        // GetString throws ArgumentOutOfRangeException for a negative length.
        return RandomNumberGenerator.GetString(Characters, length);
    }
}
