/*
 * The read members are virtual, so a subclass that serves real data overrides only the reads. The
 * write and user-setting members are not virtual, so every subclass keeps the failing writes and
 * the ignored user settings.
 */
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Extensions;

namespace Velletec.MetaService.Client.Sources;

/// <summary>
/// A source without domains, items or user settings; every write is reported as failed.
/// </summary>
internal class EmptyConfigurationSource : IConfigurationSource, IUserConfigurationSource
{
    public virtual Task<IConfigurationDomains> GetAllConfigurationDomainsAsync() => Task.FromResult(ConfigurationDomains.Empty);

    public virtual Task<IConfigurationItems> GetConfigurationItemsAsync(string domainId, string key, CultureInfo culture, int depth) => Task.FromResult(ConfigurationItems.Empty);

    public virtual Task<(bool Succeeded, IConfigurationDomain? Domain)> TryGetConfigurationDomainAsync(string domainId) => Task.FromResult<(bool, IConfigurationDomain?)>((false, null));

    public virtual Task<IDomainsConfigurationItems> GetDomainsConfigurationItemsAsync(IConfigurationDomains domains, string key, CultureInfo culture, int depth) => Task.FromResult(DomainsConfigurationItems.Empty);

    public Task<(bool Succeeded, IConfigurationWriteResult? WriteResult)> TryWriteConfigurationAsync(string domainId, IEnumerable<IModifiedConfigurationKey> modifiedKeys, IEnumerable<IModifiedConfigurationItem> modifiedItems)
    {
        // Null collections count as empty, and each modified key or item becomes a failed result.
        // For example, two keys and one item give three failed results and false, while no keys
        // and no items give true with empty lists.
        var keyResults = (modifiedKeys ?? []).Select(x => x.ToFailedResult()).ToList();
        var itemResults = (modifiedItems ?? []).Select(x => x.ToFailedResult()).ToList();
        // Nothing to write counts as success, like the other sources.
        return Task.FromResult<(bool, IConfigurationWriteResult?)>((keyResults.Count + itemResults.Count == 0, new ConfigurationWriteResult(keyResults, itemResults)));
    }

    /// <summary>
    /// User reads give an empty string rather than null.
    /// </summary>
    public Task<string> GetUserConfigurationAsync(string domainId, string userId, string context, string key) => Task.FromResult(string.Empty);

    /// <summary>
    /// The value is discarded, so a set followed by a get still yields an empty string.
    /// </summary>
    public Task SetUserConfigurationAsync(string domainId, string userId, string context, string key, string value) => Task.CompletedTask;
}
