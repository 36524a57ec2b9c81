namespace Velletec.Security.Authentication.Claims
{
    /// <summary>
    /// Claims provider for identity tokens; the non-generic form of <see cref="IClaimsProvider{TIdentity}"/>.
    /// </summary>
    public interface IClaimsProvider : IClaimsProvider<IIdentityToken>
    {
    }
}
