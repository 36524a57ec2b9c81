/*
 * Wraps the configuration writer that a manager hands out for the current domain, so a caller can
 * get a writer without naming a domain. The domain is read from the provider once, in the
 * constructor. Every later call, including flushing and disposal, is passed unchanged to that one
 * writer, and disposing this object disposes the inner writer as well.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client;

/// <summary>
/// Transient configuration writer
/// </summary>
internal class TransientConfigurationWriter : IConfigurationWriter {
    /// <summary>
    /// Configuration writer
    /// </summary>
    private readonly IConfigurationWriter _writer;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="domainProvider">Configuration domain provider</param>
    /// <param name="manager">Configuration source</param>
    /// <exception cref="ArgumentNullException"><paramref name="domainProvider"/> is <see langword="null" />.<br />-or-<br /><paramref name="manager"/> is <see langword="null" />.</exception>
    public TransientConfigurationWriter(IConfigurationDomainProvider domainProvider, IConfigurationManager manager) {
        // Both arguments are checked before either is used, so a null manager fails before the
        // provider's Get is called.
        if (domainProvider is null)
            throw new ArgumentNullException(nameof(domainProvider));
        if (manager is null)
            throw new ArgumentNullException(nameof(manager));
        // The domain is fixed at this point; if the provider later returns another domain, this
        // instance still writes to the first one.
        var domain = domainProvider.Get();
        _writer = manager.GetWriter(domain);
    }

    #region Dispose pattern
    /// <inheritdoc/>
    public ValueTask DisposeAsync() {
        // The writer obtained from the manager is disposed through this wrapper, and no other code
        // here holds a reference to it.
        return _writer.DisposeAsync();
    }
    #endregion

    #region IConfigurationWriter members

    public void AddKey(string key, ConfigurationValueType type, BindingType binding, bool hasCulture, ValueRealm valueRealm) {
        _writer.AddKey(key, type, binding, hasCulture, valueRealm);
    }

    public void AddValue(Visibility visibility, string key, string value, bool overrideExisting, Culture? culture = null) {
        _writer.AddValue(visibility, key, value, overrideExisting, culture);
    }

    /// <summary>
    /// The generic type argument is passed through unchanged, so the inner writer sees the same T
    /// as the caller.
    /// </summary>
    public void AddValues<T>(Visibility visibility, string rootKey, T obj, bool overrideExisting, Culture? culture = null) {
        _writer.AddValues(visibility, rootKey, obj, overrideExisting, culture);
    }

    public void RemoveKey(string key) {
        _writer.RemoveKey(key);
    }

    public void RemoveValue(string key, Culture? culture = null) {
        _writer.RemoveValue(key, culture);
    }

    public void RemoveValues(string rootKey) {
        _writer.RemoveValues(rootKey);
    }

    public void RemoveValues<T>(string rootKey, T obj, Culture? culture = null) {
        _writer.RemoveValues(rootKey, obj, culture);
    }

    public Task FlushAsync() {
        return _writer.FlushAsync();
    }

    public Task<(bool success, IConfigurationWriteResult result)> TryFlushAsync() {
        return _writer.TryFlushAsync();
    }
    #endregion
}
