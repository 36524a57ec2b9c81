/*
 * Public entry point that picks a back end on each call. Each method reads the current
 * configuration domain id, asks the factory for a facade for that domain, and forwards its
 * arguments unchanged. No facade is cached, so the choice reflects whatever domain id and
 * configuration are current at call time, and the factory's configuration check runs every time.
 */
using System;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Velletec.MetaService.Client.Abstractions;

namespace Cosmos.Authorization.TSS.Client;

public class TssAuthorizationReader : ITssAuthorizationReader
{
    /// <summary>
    /// Decides, for each domain id, between the TSS service facade and the resource agent facade.
    /// </summary>
    private readonly ITssAuthorizationReaderFacadeFactory _facadeFactory;
    /// <summary>
    /// Read on every call rather than at construction, so this singleton uses whatever domain id
    /// the provider returns at call time.
    /// </summary>
    private readonly IConfigurationDomainIdProvider _domainIdProvider;

    public TssAuthorizationReader(ITssAuthorizationReaderFacadeFactory facadeFactory, IConfigurationDomainIdProvider domainIdProvider)
    {
        ArgumentNullException.ThrowIfNull(facadeFactory);
        ArgumentNullException.ThrowIfNull(domainIdProvider);
        
        _facadeFactory = facadeFactory;
        _domainIdProvider = domainIdProvider;
    }

    public async Task<System.Collections.Generic.IEnumerable<Claim>> GetClaimsAsync(ClaimsIdentity identity,
        AuthorizationContext context)
    {
        // Any exception from the factory surfaces here before the facade is called, such as the
        // InvalidOperationException thrown when MetaService is not a configuration provider.
        return await _facadeFactory.CreateTssAuthorizationReader(_domainIdProvider.Get()).GetClaimsAsync(identity, context);
    }

    public async Task<System.Collections.Generic.IEnumerable<Claim>> GetClaimsAsync(string identity, CancellationToken cancellationToken = default)
    {
        return await _facadeFactory.CreateTssAuthorizationReader(_domainIdProvider.Get()).GetClaimsAsync(identity, cancellationToken);
    }

    public async Task<System.Collections.Generic.IEnumerable<Claim>> GetUserProfileClaimsAsync(string identity, CancellationToken cancellationToken = default)
    {
        return await _facadeFactory.CreateTssAuthorizationReader(_domainIdProvider.Get()).GetUserProfileClaimsAsync(identity, cancellationToken);
    }

    public async Task<System.Collections.Generic.IEnumerable<Claim>> GetClaimsByRoleAsync(string identity, string role,
        CancellationToken cancellationToken = default)
    {
        return await _facadeFactory.CreateTssAuthorizationReader(_domainIdProvider.Get()).GetClaimsByRoleAsync(identity, role, cancellationToken);
    }

    public async Task<System.Collections.Generic.IEnumerable<Claim>> GetClaimsByRoleAsync(string role,
        CancellationToken cancellationToken = default)
    {
        return await _facadeFactory.CreateTssAuthorizationReader(_domainIdProvider.Get()).GetClaimsByRoleAsync(role, cancellationToken);
    }

    public async Task<System.Collections.Generic.IEnumerable<Claim>> GetUrlClaimsByRoleAsync(string role,
        CancellationToken cancellationToken = default)
    {
        return await _facadeFactory.CreateTssAuthorizationReader(_domainIdProvider.Get()).GetUrlClaimsByRoleAsync(role, cancellationToken);
    }

    public async Task<System.Collections.Generic.IEnumerable<Claim>> GetRoleClaimsByUrlAsync(string url,
        CancellationToken cancellationToken = default)
    {
        return await _facadeFactory.CreateTssAuthorizationReader(_domainIdProvider.Get()).GetRoleClaimsByUrlAsync(url, cancellationToken);
    }

    public async Task<bool> HasAccessToUrl(string userId, string urlFilter)
    {
        // The facade's HasAccessToUrl takes no cancellation token, so this call cannot be
        // cancelled from here.
        return await _facadeFactory.CreateTssAuthorizationReader(_domainIdProvider.Get()).HasAccessToUrl(userId, urlFilter);
    }
}
