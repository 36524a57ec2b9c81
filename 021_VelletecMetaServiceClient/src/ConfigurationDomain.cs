/*
 * Represents one configuration domain with a non-empty ID, a CloudDomainId that this constructor
 * always leaves null, and an optional default culture.
 */
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client;

internal class ConfigurationDomain : IConfigurationDomain
{
    public const string SystemId = "*";
    /// <summary>
    /// Built from the same "*" value as SystemId.
    /// </summary>
    public static readonly IConfigurationDomain System = new ConfigurationDomain("*");

    private readonly CultureInfo? _defaultCulture;

    public ConfigurationDomain(string? domainId, CultureInfo? defaultCulture = null)
    {
        if (string.IsNullOrEmpty(domainId))
            throw new ArgumentException("The domain ID cannot be null or empty.", nameof(domainId));

        DomainId = domainId;
        CloudDomainId = null;
        _defaultCulture = defaultCulture;
    }

    public string DomainId { get; }
    public string? CloudDomainId { get; }
    /// <summary>
    /// Evaluated on every read, so a domain built without a culture follows the current culture of
    /// whichever thread asks.
    /// </summary>
    public CultureInfo DefaultCulture => _defaultCulture ?? CultureInfo.CurrentCulture;

    public override string ToString() => DomainId;

    public static bool IsSystem(string domainId) => domainId.IsSystemDomainId();
}
