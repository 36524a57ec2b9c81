namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// JWT defaults.
/// </summary>
public static class JwtDefaults
{
    /// <summary>
    /// The default authentication scheme.
    /// </summary>
    public const string AuthenticationScheme = "Bearer";
}
