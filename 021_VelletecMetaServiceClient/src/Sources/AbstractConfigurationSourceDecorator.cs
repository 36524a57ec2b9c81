/*
 * Lets a subclass supply one writable configuration source through CreateSource and forwards both
 * reads and writes to it. The read-only base obtains its source through CreateReadOnlySource,
 * which here returns this same lazily created instance. As a result CreateSource runs at most
 * once, and only on first use.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Sources;

/// <summary>
/// Abstract configuration source decorator
/// </summary>
internal abstract class AbstractConfigurationSourceDecorator : AbstractReadOnlyConfigurationSourceDecorator, IConfigurationSource {
    /// <summary>
    /// Configuration source
    /// </summary>
    private readonly Lazy<IConfigurationSource> _source;

    /// <summary>
    /// Constructor
    /// </summary>
    protected AbstractConfigurationSourceDecorator() : base() {
        // Creation is deferred, so CreateSource does not run inside the constructor, before
        // subclass constructors have set their fields.
        _source = new Lazy<IConfigurationSource>(CreateSource);
    }

    #region IConfigurationSource members

    public virtual Task<(bool Succeeded, IConfigurationWriteResult? WriteResult)> TryWriteConfigurationAsync(string domainId, IEnumerable<IModifiedConfigurationKey> modifiedKeys, IEnumerable<IModifiedConfigurationItem> modifiedItems) {
        return _source.Value.TryWriteConfigurationAsync(domainId, modifiedKeys, modifiedItems);
    }
    #endregion

    /// <summary>
    /// Creates a configuration source
    /// </summary>
    /// <returns>Configuration source</returns>
    protected abstract IConfigurationSource CreateSource();

    #region AbstractReadOnlyConfigurationSourceDecorator implementtion
    /// <inheritdoc/>
    protected override IReadOnlyConfigurationSource CreateReadOnlySource() {
        return _source.Value;
    }
    #endregion
}
