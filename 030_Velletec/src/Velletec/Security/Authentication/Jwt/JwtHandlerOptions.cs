namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// Options of <see cref="JwtHandler"/>.
/// </summary>
public class JwtHandlerOptions
{
    /// <summary>
    /// Gets or sets whether an Authorization header already on the request is replaced even when its
    /// scheme is <see cref="AuthenticationScheme"/>. Defaults to false.
    /// </summary>
    public bool OverrideCurrent { get; set; }

    /// <summary>
    /// Gets or sets the scheme of the Authorization header. Defaults to <see cref="JwtDefaults.AuthenticationScheme"/>.
    /// </summary>
    public string AuthenticationScheme { get; set; } = JwtDefaults.AuthenticationScheme;
}
