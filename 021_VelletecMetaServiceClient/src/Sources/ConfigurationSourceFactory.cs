/*
 * The overriding CreateSource decides between the unit-testing pair and the meta service. The
 * private overload maps each ConfigurationSource value to a concrete source, and it reads the
 * developer XML file only when the Developer value is asked for. The nested developer source
 * answers domain and item reads from that parsed file and from the memory options' domain list. It
 * inherits writes and user settings from the empty source.
 */
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Events;
using Velletec.MetaService.Client.Options;

namespace Velletec.MetaService.Client.Sources;

/// <summary>
/// Picks the configuration source when first used: the meta service (or an empty source for the
/// URI "file://dev/null"), or in unit testing the combination of the primary and secondary sources
/// that the options name. With the cache enabled the result is wrapped in a
/// <see cref="CachedConfigurationSource"/>.
/// </summary>
internal class ConfigurationSourceFactory : AbstractConfigurationSourceDecorator
{
    private readonly IApplicationKeyProvider _applicationKeyProvider;
    private readonly IMetaServiceUriProvider _metaServiceUriProvider;
    private readonly IMetaServiceLocalUriProvider? _metaServiceLocalUriProvider;
    private readonly IMemorySourceOptions _memorySourceOptions;
    private readonly IUnitTestingOptions _unitTestingOptions;
    private readonly ICacheOptions _cacheOptions;
    private readonly ICacheEvents _cacheEvents;

    /// <summary>
    /// Only the local URI provider may be null; that matters only when the Developer source is
    /// requested, because ReadDeveloperFile then throws.
    /// </summary>
    public ConfigurationSourceFactory(IApplicationKeyProvider applicationKeyProvider, IMetaServiceUriProvider metaServiceUriProvider,
        IMemorySourceOptions memorySourceOptions, IUnitTestingOptions unitTestingOptions, ICacheOptions cacheOptions, ICacheEvents cacheEvents,
        IMetaServiceLocalUriProvider? metaServiceLocalUriProvider = null)
    {
        _applicationKeyProvider = applicationKeyProvider ?? throw new ArgumentNullException(nameof(applicationKeyProvider));
        _metaServiceUriProvider = metaServiceUriProvider ?? throw new ArgumentNullException(nameof(metaServiceUriProvider));
        _memorySourceOptions = memorySourceOptions ?? throw new ArgumentNullException(nameof(memorySourceOptions));
        _unitTestingOptions = unitTestingOptions ?? throw new ArgumentNullException(nameof(unitTestingOptions));
        _cacheOptions = cacheOptions ?? throw new ArgumentNullException(nameof(cacheOptions));
        _cacheEvents = cacheEvents ?? throw new ArgumentNullException(nameof(cacheEvents));
        _metaServiceLocalUriProvider = metaServiceLocalUriProvider;
    }

    /// <inheritdoc />
    protected override IConfigurationSource CreateSource()
    {
        // Both unit-testing sources go through the same overload, so either may be any
        // ConfigurationSource value, e.g. Memory as primary and Developer as secondary.
        var source = _unitTestingOptions.Enabled
            ? new CombineConfigurationSource(CreateSource(_unitTestingOptions.PrimarySource), CreateSource(_unitTestingOptions.SecondarySource))
            : CreateSource(ConfigurationSource.MetaService);

        // The cache wraps the finished source as a whole, including a combined pair, not each part
        // separately.
        return _cacheOptions.Enabled
            ? new CachedConfigurationSource(source, _cacheEvents, _cacheOptions.CacheMissThrottleDelay)
            : source;
    }

    private IConfigurationSource CreateSource(ConfigurationSource source)
    {
        // The URI check is case-insensitive. A null URI gives a null AbsoluteUri, which does not
        // match, so MetaServiceSource is created. A value outside the listed cases throws
        // ArgumentOutOfRangeException.
        return source switch
        {
            ConfigurationSource.Developer => new DeveloperConfigurationSource(ReadDeveloperFile(), _memorySourceOptions),
            ConfigurationSource.Empty => new EmptyConfigurationSource(),
            ConfigurationSource.Memory => new SimpleMemoryConfigurationSource(_memorySourceOptions),
            ConfigurationSource.MetaService => string.Equals(_metaServiceUriProvider.Get()?.AbsoluteUri, "file://dev/null", StringComparison.OrdinalIgnoreCase)
                ? new EmptyConfigurationSource()
                : new MetaServiceSource(_applicationKeyProvider, _metaServiceUriProvider),
            _ => throw new ArgumentOutOfRangeException(nameof(source), source, null),
        };
    }

    /// <summary>
    /// The developer file is the XML file the "MetaServiceLocal" setting points at
    /// (e.g. "file://~/MetaService.xml", relative to the application directory).
    /// </summary>
    private IConfigurationItems ReadDeveloperFile()
    {
        // A missing provider, a null URI and a non-file scheme all lead to the same
        // InvalidOperationException.
        var uri = _metaServiceLocalUriProvider?.Get();
        if (uri == null || !uri.IsFile)
        {
            throw new InvalidOperationException("The developer configuration source needs the setting 'MetaServiceLocal' pointing at an XML file (file://...).");
        }

        // The whole file is read synchronously from the URI's local path on every Developer source
        // creation, and a missing file throws from File.ReadAllText.
        return XmlConfigurationFileReader.Read(File.ReadAllText(uri.LocalPath));
    }

    /// <summary>
    /// Read-only source serving the developer file's items as system ("*") values; the memory
    /// source's domain IDs are listed as domains, so their readers fall back to these values.
    /// Writes are reported as failed.
    /// </summary>
    private sealed class DeveloperConfigurationSource : EmptyConfigurationSource
    {
        private readonly IConfigurationItems _items;
        private readonly IConfigurationDomains _domains;

        public DeveloperConfigurationSource(IConfigurationItems items, IMemorySourceOptions memorySourceOptions)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
            // System domain IDs are filtered out, so the "*" domain is never listed among the
            // ordinary domains.
            _domains = new ConfigurationDomains.Builder()
                .AddRange(memorySourceOptions?.DomainIds.Where(x => !ConfigurationDomain.IsSystem(x)).Select(x => new ConfigurationDomain(x)))
                .Build();
        }

        public override Task<IConfigurationDomains> GetAllConfigurationDomainsAsync() => Task.FromResult(_domains);

        /// <summary>
        /// An unknown domain ID gives false with a null domain, because TryGetValue leaves the out
        /// value at its default.
        /// </summary>
        public override Task<(bool Succeeded, IConfigurationDomain? Domain)> TryGetConfigurationDomainAsync(string domainId)
            => Task.FromResult<(bool, IConfigurationDomain?)>((_domains.TryGetValue(domainId, out var domain), domain));

        public override Task<IConfigurationItems> GetConfigurationItemsAsync(string domainId, string key, CultureInfo culture, int depth)
            => Task.FromResult(GetItems(domainId, key, depth));

        /// <summary>
        /// Culture is ignored. A null domain set is treated as empty, and every requested domain
        /// gets an entry, non-system ones with empty items.
        /// </summary>
        public override Task<IDomainsConfigurationItems> GetDomainsConfigurationItemsAsync(IConfigurationDomains domains, string key, CultureInfo culture, int depth)
        {
            var builder = new DomainsConfigurationItems.Builder();
            foreach (var domainId in (domains ?? ConfigurationDomains.Empty).Keys)
            {
                builder.Add(domainId, GetItems(domainId, key, depth));
            }

            return Task.FromResult(builder.Build());
        }

        /// <summary>
        /// Only the system domain ID gets items: for "*", the file's items are cut down by FromKey
        /// with the key and depth, and any other ID gets ConfigurationItems.Empty.
        /// </summary>
        private IConfigurationItems GetItems(string domainId, string key, int depth)
        {
            return ConfigurationDomain.IsSystem(domainId)
                ? new ConfigurationItems.Builder(_items).FromKey(key, depth).Build()
                : ConfigurationItems.Empty;
        }
    }
}
