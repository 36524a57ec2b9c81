namespace Velletec.MetaService.Client.Sources;

/// <summary>
/// User specific configuration source decorator
/// </summary>
internal abstract class AbstractUserConfigurationSourceDecorator : IUserConfigurationSource {
    /// <summary>
    /// User configuration source
    /// </summary>
    private readonly Lazy<IUserConfigurationSource> _source;

    /// <summary>
    /// Constructor
    /// </summary>
    protected AbstractUserConfigurationSourceDecorator() {
        // The source is created on the first read or write and then reused; Lazy's default mode
        // makes creation thread-safe.
        _source = new Lazy<IUserConfigurationSource>(CreateSource);
    }

    #region IUserConfigurationSource members

    public virtual Task<string> GetUserConfigurationAsync(string domainId, string userId, string context, string key) {
        return _source.Value.GetUserConfigurationAsync(domainId, userId, context, key);
    }

    public virtual Task SetUserConfigurationAsync(string domainId, string userId, string context, string key, string value) {
        return _source.Value.SetUserConfigurationAsync(domainId, userId, context, key, value);
    }
    #endregion

    /// <summary>
    /// Creates a user configuration source
    /// </summary>
    /// <returns>User configuration source</returns>
    protected abstract IUserConfigurationSource CreateSource();
}
