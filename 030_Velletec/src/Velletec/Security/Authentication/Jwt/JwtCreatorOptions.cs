using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Velletec.Security.Claims;

namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// Options of a named <see cref="IJwtCreator"/>.
/// </summary>
public class JwtCreatorOptions
{
    private readonly Dictionary<string, string> _outboundClaimTypeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private readonly List<Action<IDictionary<string, string>>> _outboundClaimTypeMapActions = new List<Action<IDictionary<string, string>>>();
    private readonly List<Func<SecurityTokenDescriptor, Task>> _tokenDescriptorActions = new List<Func<SecurityTokenDescriptor, Task>>();
    private Func<ISigningCredentialsProvider>? _signingCredentialsProviderFactory;

    /// <summary>
    /// Gets or sets the audience (aud) of the tokens.
    /// </summary>
    public string? Audience { get; set; }

    /// <summary>
    /// Gets or sets the issuer (iss) of the tokens.
    /// </summary>
    public string? Issuer { get; set; }

    /// <summary>
    /// Gets or sets how long a token is valid. Defaults to 5 minutes.
    /// </summary>
    public TimeSpan Lifetime { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Gets or sets whether the current user's claims go into the token. Defaults to true.
    /// </summary>
    public bool AddCurrentUserClaims { get; set; } = true;

    /// <summary>
    /// Gets or sets the filter that picks which of the current user's claims go into the token.
    /// Defaults to <see cref="ClaimsFilter.BasicFilter"/>.
    /// </summary>
    public ClaimsFilter AddCurrentUserClaimsFilter { get; set; } = ClaimsFilter.BasicFilter;

    /// <summary>
    /// Maps a claim type to the claim name written in the token.
    /// </summary>
    public void AddOutboundClaimType(string inboundClaimType, string outboundClaimType)
    {
        if (inboundClaimType is null) throw new ArgumentNullException(nameof(inboundClaimType));
        if (outboundClaimType is null) throw new ArgumentNullException(nameof(outboundClaimType));

        _outboundClaimTypeMap[inboundClaimType] = outboundClaimType;
    }

    /// <summary>
    /// Adds every mapping of <paramref name="map"/>; a later mapping of the same claim type wins.
    /// </summary>
    public void AddOutboundClaimTypeMap(IEnumerable<KeyValuePair<string, string>> map)
    {
        if (map is null) throw new ArgumentNullException(nameof(map));

        foreach (var (key, value) in map)
        {
            AddOutboundClaimType(key, value);
        }
    }

    /// <summary>
    /// Adds an action that changes the claim type map each time a token is created.
    /// </summary>
    public void AddOutboundClaimTypeMapAction(Action<IDictionary<string, string>> action)
    {
        _outboundClaimTypeMapActions.Add(action ?? throw new ArgumentNullException(nameof(action)));
    }

    /// <summary>
    /// Signs the tokens with fixed credentials.
    /// </summary>
    public void SetSigningCredentials(SigningCredentials signingCredentials)
    {
        if (signingCredentials is null) throw new ArgumentNullException(nameof(signingCredentials));

        SetSigningCredentialsProvider(new FixedSigningCredentialsProvider(signingCredentials));
    }

    /// <summary>
    /// Signs the tokens with the credentials of <paramref name="provider"/>; the last credentials set win.
    /// </summary>
    public void SetSigningCredentialsProvider(ISigningCredentialsProvider provider)
    {
        if (provider is null) throw new ArgumentNullException(nameof(provider));

        _signingCredentialsProviderFactory = () => provider;
    }

    /// <summary>
    /// Signs the tokens with the credentials of the provider that <paramref name="providerFactory"/> gives.
    /// </summary>
    public void SetSigningCredentialsProvider(Func<ISigningCredentialsProvider> providerFactory)
    {
        _signingCredentialsProviderFactory = providerFactory ?? throw new ArgumentNullException(nameof(providerFactory));
    }

    /// <summary>
    /// Adds an action run on every token descriptor before the token is signed.
    /// </summary>
    public void AddTokenDescriptorAction(Func<SecurityTokenDescriptor, Task> action)
    {
        _tokenDescriptorActions.Add(action ?? throw new ArgumentNullException(nameof(action)));
    }

    /// <summary>
    /// Gets the claim type map with the map actions applied.
    /// </summary>
    public IDictionary<string, string> GetOutboundClaimTypeMap()
    {
        var map = new Dictionary<string, string>(_outboundClaimTypeMap, StringComparer.OrdinalIgnoreCase);

        foreach (var action in _outboundClaimTypeMapActions)
        {
            action(map);
        }

        return map;
    }

    /// <summary>
    /// Gets the token descriptor actions in the order they were added.
    /// </summary>
    public IReadOnlyList<Func<SecurityTokenDescriptor, Task>> TokenDescriptorActions => _tokenDescriptorActions;

    /// <summary>
    /// Gets the signing credentials; throws when none are configured, since tokens are always signed.
    /// </summary>
    public async Task<SigningCredentials> GetSigningCredentialsAsync()
    {
        var provider = _signingCredentialsProviderFactory?.Invoke()
            ?? throw new InvalidOperationException("No signing credentials are configured for the JWT creator.");

        return await provider.GetSigningCredentialsAsync().ConfigureAwait(false)
            ?? throw new InvalidOperationException("The signing credentials provider gave no credentials.");
    }

    /// <summary>
    /// Copies what is set on this instance onto <paramref name="target"/>; an unset audience or issuer
    /// leaves the target's value.
    /// </summary>
    public void CopyTo(JwtCreatorOptions target)
    {
        if (target is null) throw new ArgumentNullException(nameof(target));

        target.Audience = Audience ?? target.Audience;
        target.Issuer = Issuer ?? target.Issuer;
        target.Lifetime = Lifetime;
        target.AddCurrentUserClaims = AddCurrentUserClaims;
        target.AddCurrentUserClaimsFilter = AddCurrentUserClaimsFilter;
        target.AddOutboundClaimTypeMap(_outboundClaimTypeMap);
        target._outboundClaimTypeMapActions.AddRange(_outboundClaimTypeMapActions);
        target._tokenDescriptorActions.AddRange(_tokenDescriptorActions);
        if (_signingCredentialsProviderFactory != null)
        {
            target._signingCredentialsProviderFactory = _signingCredentialsProviderFactory;
        }
    }

    private sealed class FixedSigningCredentialsProvider : ISigningCredentialsProvider
    {
        private readonly SigningCredentials _signingCredentials;

        public FixedSigningCredentialsProvider(SigningCredentials signingCredentials)
        {
            _signingCredentials = signingCredentials;
        }

        public Task<SigningCredentials> GetSigningCredentialsAsync() => Task.FromResult(_signingCredentials);
    }
}
