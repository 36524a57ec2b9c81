using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client;

/// <summary>
/// Application user specific configuration
/// </summary>
internal class UserConfiguration : IUserConfiguration {
    /// <summary>
    /// User configuration source
    /// </summary>
    private readonly IUserConfigurationSource _source;

    /// <summary>
    /// Configuration domain
    /// </summary>
    private readonly IConfigurationDomain _domain;

    /// <summary>
    /// User ID
    /// </summary>
    private readonly string _userId;

    /// <summary>
    /// Configuration context
    /// </summary>
    private readonly string _context;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="source">User configuration source</param>
    /// <param name="domain">Configuration domain</param>
    /// <param name="userId">User ID</param>
    /// <param name="context">Configuration context</param>
    /// <exception cref="ArgumentNullException"><paramref name="source"/> is <see langword="null" />.<br />-or-<br /><paramref name="domain"/> is <see langword="null" />.<br />-or-<br /><paramref name="userId"/> is <see langword="null" />.<br />-or-<br /><paramref name="context"/> is <see langword="null" />.</exception>
    public UserConfiguration(IUserConfigurationSource source, IConfigurationDomain domain, string userId, string context) {
        _source = source ?? throw new ArgumentNullException(nameof(source));
        _domain = domain ?? throw new ArgumentNullException(nameof(domain));
        _userId = userId ?? throw new ArgumentNullException(nameof(userId));
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    #region IUserConfiguration members

    public async Task<T?> GetAsync<T>(string key, IStringSerializer<T>? serializer = null) {
        // Without a caller serializer, values are stored as JSON text, and reads must use the same
        // serializer as writes.
        serializer ??= GetDefaultSerializer<T>();

        var storedValue = await _source.GetUserConfigurationAsync(_domain.DomainId, _userId, _context, key).ConfigureAwait(false);

        // A missing stored value becomes an empty string, so the serializer decides what an absent
        // setting yields for type T.
        return serializer.Deserialize(storedValue ?? string.Empty);
    }

    public Task SetAsync<T>(string key, T value, IStringSerializer<T>? serializer = null) {
        serializer ??= GetDefaultSerializer<T>();

        // A null serialization result is stored as an empty string, matching how GetAsync treats a
        // missing value.
        var serializedValue = serializer.Serialize(value) ?? string.Empty;

        // Settings are keyed by domain, user, context and key together; changing any one of them
        // addresses a different stored value.
        return _source.SetUserConfigurationAsync(_domain.DomainId, _userId, _context, key, serializedValue);
    }
    #endregion

    /// <summary>
    /// Get default serializer
    /// </summary>
    /// <typeparam name="T">Value type</typeparam>
    /// <returns>Value serializer</returns>
    private static IStringSerializer<T> GetDefaultSerializer<T>() {
        return new JsonStringSerializer<T>();
    }
}
