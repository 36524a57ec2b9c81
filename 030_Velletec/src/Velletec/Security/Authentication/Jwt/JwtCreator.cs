using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Velletec.Security.Principal.Abstractions;

namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// Creates signed JWTs from <see cref="JwtCreatorOptions"/>: audience, issuer, lifetime, the current
/// user's claims through the options' filter, the token descriptor actions, and the claim type map.
/// </summary>
public class JwtCreator : IJwtCreator
{
    private readonly JwtCreatorOptions _options;
    private readonly IPrincipalProvider _principalProvider;

    /// <summary>
    /// Initializes a new instance of <see cref="JwtCreator"/>.
    /// </summary>
    /// <param name="options">The creator options.</param>
    /// <param name="principalProvider">Gives the current user; without it no user claims are added.</param>
    public JwtCreator(JwtCreatorOptions options, IPrincipalProvider? principalProvider = null)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _principalProvider = principalProvider ?? NullPrincipalProvider.Instance;
    }

    /// <inheritdoc />
    public async Task<string> CreateAsync()
    {
        var now = DateTime.UtcNow;
        var descriptor = new SecurityTokenDescriptor
        {
            Audience = _options.Audience,
            Issuer = _options.Issuer,
            IssuedAt = now,
            NotBefore = now,
            Expires = now.Add(_options.Lifetime),
            Subject = new ClaimsIdentity(),
        };

        if (_options.AddCurrentUserClaims && _principalProvider.TryGet(out var principal))
        {
            foreach (var claim in _options.AddCurrentUserClaimsFilter.Filter(principal.Claims))
            {
                descriptor.AddClaim(new Claim(claim.Type, claim.Value, claim.ValueType));
            }
        }

        foreach (var action in _options.TokenDescriptorActions)
        {
            await action(descriptor).ConfigureAwait(false);
        }

        descriptor.SigningCredentials = await _options.GetSigningCredentialsAsync().ConfigureAwait(false);

        var handler = new JwtSecurityTokenHandler
        {
            OutboundClaimTypeMap = _options.GetOutboundClaimTypeMap(),
        };

        return handler.CreateEncodedJwt(descriptor);
    }
}
