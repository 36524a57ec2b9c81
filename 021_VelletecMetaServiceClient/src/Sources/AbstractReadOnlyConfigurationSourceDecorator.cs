/*
 * Forwards each read-only configuration call and each reset to a source that a subclass builds in
 * CreateReadOnlySource. That source is built on the first call that needs it and is reused for
 * every later call. Because every member is virtual, a subclass can override one call while the
 * rest keep forwarding.
 */
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Sources;

/// <summary>
/// Read only configuration source decorator
/// </summary>
internal abstract class AbstractReadOnlyConfigurationSourceDecorator : IReadOnlyConfigurationSource, IResettable {
    /// <summary>
    /// Configuration source
    /// </summary>
    private readonly Lazy<IReadOnlyConfigurationSource> _source;

    /// <summary>
    /// Constructor
    /// </summary>
    protected AbstractReadOnlyConfigurationSourceDecorator() {
        // The factory runs on the first access of Value, not here, so a subclass's own fields are
        // already set when CreateReadOnlySource runs.
        _source = new Lazy<IReadOnlyConfigurationSource>(CreateReadOnlySource);
    }

    #region IReadOnlyConfigurationSource members

    public virtual Task<IConfigurationDomains> GetAllConfigurationDomainsAsync() {
        return _source.Value.GetAllConfigurationDomainsAsync();
    }

    public virtual Task<IConfigurationItems> GetConfigurationItemsAsync(string domainId, string? key, CultureInfo? culture, int depth) {
        return _source.Value.GetConfigurationItemsAsync(domainId, key, culture, depth);
    }

    public virtual Task<IDomainsConfigurationItems> GetDomainsConfigurationItemsAsync(IConfigurationDomains domains, string? key, CultureInfo? culture, int depth) {
        return _source.Value.GetDomainsConfigurationItemsAsync(domains, key, culture, depth);
    }

    public virtual Task<(bool Succeeded, IConfigurationDomain? Domain)> TryGetConfigurationDomainAsync(string domainId) {
        return _source.Value.TryGetConfigurationDomainAsync(domainId);
    }
    #endregion

    #region IResettable members

    /// <summary>
    /// Resetting creates the source if it does not exist yet. For a source that does not implement
    /// IResettable, this call does nothing.
    /// </summary>
    public virtual void Reset() {
        (_source.Value as IResettable)?.Reset();
    }

    public virtual void Reset(string domainId) {
        (_source.Value as IResettable)?.Reset(domainId);
    }
    #endregion

    /// <summary>
    /// Creates a read only configuration source
    /// </summary>
    /// <returns>Configuration source</returns>
    protected abstract IReadOnlyConfigurationSource CreateReadOnlySource();
}
