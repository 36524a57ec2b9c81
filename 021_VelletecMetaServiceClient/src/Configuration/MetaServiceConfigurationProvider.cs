using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Events;
using Velletec.MetaService.Client.Options;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

namespace Velletec.MetaService.Client.Configuration
{
    /// <summary>
    /// Exposes meta service settings through the standard configuration system. It stays inert
    /// until both a configuration manager and a domain id provider are known, either from the
    /// source or from Initialize.
    /// </summary>
    internal class MetaServiceConfigurationProvider : ConfigurationProvider, IDisposable
    {
        /// <summary>
        /// Keys under "Domains:{id}:..." address a specific tenant domain; other keys go to the
        /// current domain.
        /// </summary>
        private static readonly ConfigurationSection DomainsSection = new ConfigurationSection("Domains");

        private static readonly ConfigurationSection MetaAddressKeySection = new ConfigurationSection("Public:Address");
        private static readonly ConfigurationSection MetaPathKeySection = new ConfigurationSection("Public:Path");

        private readonly IDisposable _changeTokenRegistration;
        private readonly ISet<string> _excludeKeys;
        private readonly ISet<string> _excludePaths;
        private readonly ISet<string> _topLevelWhiteListKeys;
        private IConfigurationManager _configurationManager;
        private IConfigurationDomainIdProvider _domainIdProvider;
        /// <summary>
        /// Flag indicating if the Initialize(IServiceProvider) method has been called on the current 
        /// instance of this class.
        /// </summary>
        private volatile bool _initialized;

        public MetaServiceConfigurationProvider(MetaServiceConfigurationSource source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            _configurationManager = source.ConfigurationManager;
            _domainIdProvider = source.DomainIdProvider;

            if (source.ConfigurationManagerWatcher != null)
            {
                // Each change token the watcher signals triggers a full Load, and the registration
                // re-subscribes for the next change until disposed.
                _changeTokenRegistration = ChangeToken.OnChange(() => source.ConfigurationManagerWatcher.Watch(), Load);
            }

            _excludeKeys = source.ExcludeKeys;
            _excludePaths = source.ExcludePaths;
            _topLevelWhiteListKeys = source.TopLevelWhiteListKeys;

            // When the source already supplies both services, no Initialize call is needed, and
            // Initialize returns early without subscribing to reset events.
            _initialized = _configurationManager != null && _domainIdProvider != null;
        }

        public void Dispose()
        {
            _changeTokenRegistration?.Dispose();
        }

        /// <summary>
        /// Initialize an instance of this class using the specified <see cref="IServiceProvider"/>. If
        /// not done then the configuration manager and other services are not resolved and will simply be
        /// ignored making this provider not functional.
        /// </summary>
        /// <param name="serviceProvider">A <see cref="IServiceProvider"/>.</param>
        /// <exception cref="ArgumentNullException">Thrown if parameter serviceProvider is null</exception>
        public void Initialize(IServiceProvider serviceProvider)
        {
            if (_initialized)
            {
                return;
            }

            if (serviceProvider == null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            if (_configurationManager == null)
            {
                _configurationManager = serviceProvider.GetRequiredService<IConfigurationManager>();
            }

            if (_domainIdProvider == null)
            {
                _domainIdProvider = serviceProvider.GetRequiredService<IConfigurationDomainIdProvider>();
            }

            // The flag is set before Load because Load returns without doing anything while the
            // provider is uninitialized.
            SubscribeToResetEvents(serviceProvider);
            _initialized = true;
            Load();
        }

        /// <inheritdoc />
        public override bool TryGet(string key, out string value)
        {
            if (!_initialized)
            {
                value = null;
                return false;
            }

            // Values already cached by Load win; the reader is queried only for keys that Load did
            // not capture.
            if (base.TryGet(key, out value))
            {
                return true;
            }

            (string domainId, string domainKey) = GetDomainIdAndKey(key, fallbackToSystem: true);

            if (ExcludeKey(domainKey))
            {
                value = null;
                return false;
            }

            // Only the wildcard domain or a domain listed under "Domains" during the last Load is
            // readable, so a domain created after that Load is unseen until the next reload.
            if (!TryGetReader(domainId, out IConfigurationReader reader))
            {
                value = null;
                return false;
            }

            MetaKey metaKey = ToMetaKey(domainKey);

            // Address and path keys report success only for a non-empty URI string, so a missing
            // URI and an empty URI both count as absent.
            if (metaKey.IsMetaAddressKey || metaKey.IsMetaPathKey)
            {
                reader.TryGetUri(metaKey, out Uri uri);
                value = uri?.OriginalString;
                return !string.IsNullOrEmpty(value);
            }

            return reader.TryGetString(metaKey, out value);
        }

        /// <inheritdoc />
        public override void Set(string key, string value)
        {
            if (!_initialized)
            {
                return;
            }

            (string domainId, string domainKey) = GetDomainIdAndKey(key, fallbackToSystem: false);

            if (ExcludeKey(domainKey))
            {
                return;
            }

            MetaKey metaKey = ToMetaKey(domainKey);
            IConfigurationWriter writer = _configurationManager.GetWriter(domainId);
            // Each Set flushes immediately, so every call produces its own write to the service.
            writer.AddValue(metaKey, value);
            writer.Flush();

            // TryGet answers from the values Load cached first, so a cached key takes the new value.
            if (Data.ContainsKey(key))
            {
                Data[key] = value;
            }
        }

        /// <inheritdoc />
        public override void Load()
        {
            if (!_initialized)
            {
                return;
            }

            // Keys are case-insensitive to match configuration key lookups.
            var data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (IConfigurationDomain domain in _configurationManager.ListDomains())
            {
                // Lists each domain as "Domains:{id}" = id. TryGetReader checks these entries
                // later to decide whether a domain is known.
                data[CreateDomainsKey(domain.DomainId)] = domain.DomainId;
            }

            string applicationKey = _configurationManager.ApplicationKey;

            IConfigurationReader systemReader = _configurationManager.GetSystemReader();

            if (systemReader.TryGetItems(applicationKey, int.MaxValue,
                out IEnumerable<IConfigurationItem> configurationItems))
            {
                // Item keys drop the application key's leading parts, and underscores in the
                // remaining parts become dots. For example, with an application key of level 2,
                // the parts a, b, Foo_Bar, X become the key "Foo.Bar:X".
                int applicationKeyLevel = applicationKey.AsMetaKey().Level;

                foreach (IConfigurationItem configurationItem in configurationItems)
                {
                    string configurationKeyValue = configurationItem.Value;

                    // Items with an empty value are skipped, so they never appear in Data.
                    if (string.IsNullOrEmpty(configurationKeyValue))
                    {
                        continue;
                    }

                    var keyParts = configurationItem.Key.AsMetaKey().KeyParts
                        .Skip(applicationKeyLevel)
                        .Select(keyPart => keyPart.Replace('_', '.'));

                    string dataKey = ConfigurationPath.Combine(keyParts);

                    if (ExcludeKey(dataKey))
                    {
                        continue;
                    }

                    data[dataKey] = configurationKeyValue;
                }
            }

            // Swaps in the whole dictionary at once, so a key removed from the service also
            // disappears on reload.
            Data = data;
            OnReload();
        }


        public override IEnumerable<string> GetChildKeys(IEnumerable<string> earlierKeys, string parentPath)
        {
            if (!_initialized)
            {
                return earlierKeys;
            }

            var childKeys = new List<string>(base.GetChildKeys(earlierKeys, parentPath));

            // At the root only the cached keys are returned; the service is asked for children
            // only under a non-empty path.
            if (string.IsNullOrEmpty(parentPath))
            {
                return childKeys;
            }

            (string domainId, string key) = GetDomainIdAndKey(parentPath, fallbackToSystem: true);

            if (ExcludePath(key))
            {
                return childKeys;
            }

            if (!IsTopLevelWhiteListed(key))
            {
                return childKeys;
            }

            if (!TryGetReader(domainId, out IConfigurationReader reader))
            {
                return childKeys;
            }

            MetaKey metaKey = ToMetaKey(key);

            // Depth 1 fetches only direct children. Their names are merged with the cached keys,
            // so the list may contain duplicates.
            if (!reader.TryGetItems(metaKey, 1, false, out IEnumerable<IConfigurationItem> items))
            {
                return childKeys;
            }

            childKeys.AddRange(items.Select(item => item.Name));
            // Removes excluded children from the combined list, including ones that came from the
            // cache.
            childKeys.RemoveAll(name => ExcludeKey(ConfigurationPath.Combine(key, name)));

            childKeys.Sort(ConfigurationKeyComparer.Instance);
            return childKeys;
        }

        private static string CreateDomainsKey(string domainId)
        {
            return ConfigurationPath.Combine(DomainsSection, domainId);
        }

        /// <summary>
        /// A key is hidden when it is listed exactly, lies under an excluded path prefix, or sits
        /// outside the top-level allow list.
        /// </summary>
        private bool ExcludeKey(string key)
        {
            return _excludeKeys.Contains(key) || ExcludePath(key) || !IsTopLevelWhiteListed(key);
        }

        private bool ExcludePath(string? key)
        {
            key ??= string.Empty;
            // This is a plain prefix match, so an excluded path "Foo" also hides "FooBar", not
            // only "Foo:...".
            return _excludePaths.Any(path => key.StartsWith(path, StringComparison.OrdinalIgnoreCase));
        }

        private bool IsTopLevelWhiteListed(string? key)
        {
            if (_topLevelWhiteListKeys.Count == 0)
            {
                // empty -> all top-levels allowed
                return true;
            }

            // With an allow list present, blank keys are never allowed.
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(key) && !key.Contains(ConfigurationPath.KeyDelimiter))
            {
                return _topLevelWhiteListKeys.Contains(key);
            }

            string parentKey = key.Split(ConfigurationPath.KeyDelimiter, StringSplitOptions.None)[0];
            return _topLevelWhiteListKeys.Contains(parentKey);
        }

        private (string DomainId, string DomainKey) GetDomainIdAndKey(string key, bool fallbackToSystem = false)
        {
            // Needs at least an id and one more segment. A bare "Domains:{id}" falls through and
            // is treated as an ordinary key.
            if (DomainsSection.IsParentTo(key, out string[]? relativeKeys) && relativeKeys.Length > 1)
            {
                string domainId = relativeKeys[0];
                string domainKey = ConfigurationPath.Combine(relativeKeys[1..]);
                return (domainId, domainKey);
            }

            return (fallbackToSystem ? _domainIdProvider.GetOrSystem() : _domainIdProvider.Get(), key);
        }

        /// <summary>
        /// Chains onto any existing reset handlers rather than replacing them, running the earlier
        /// handler first and then reloading.
        /// </summary>
        private void SubscribeToResetEvents(IServiceProvider serviceProvider)
        {
            MetaServiceClientOptions options = serviceProvider.GetService<IOptions<MetaServiceClientOptions>>()?.Value;

            if (options == null)
            {
                return;
            }

            ResetEvents resetEvents = options.Events.Reset;

            Func<EventContext, Task>? currentOnResetFunc = resetEvents.OnResetConfigurationManager;
            resetEvents.OnResetConfigurationManager = async context =>
            {
                if (currentOnResetFunc != null)
                {
                    await currentOnResetFunc(context);
                }

                Load();
            };

            Func<DomainEventContext, Task>? currentOnResetForDomainFunc =
                resetEvents.OnResetConfigurationManagerForDomain;
            resetEvents.OnResetConfigurationManagerForDomain = async context =>
            {
                if (currentOnResetForDomainFunc != null)
                {
                    await currentOnResetForDomainFunc(context);
                }

                Load();
            };
        }

        /// <summary>
        /// An address or path key keeps its remainder as one string after the scheme. Every other
        /// key is split on ':' into meta key parts.
        /// </summary>
        private static MetaKey ToMetaKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return MetaKey.Empty;
            }

            if (MetaAddressKeySection.IsParentTo(key, out string? path))
            {
                return (MetaKey)("mak://" + path);
            }

            if (MetaPathKeySection.IsParentTo(key, out path))
            {
                return (MetaKey)("mpk://" + path);
            }

            return new MetaKey(key.Split(ConfigurationPath.KeyDelimiter, StringSplitOptions.None));
        }

        private bool TryGetReader(string domainId, out IConfigurationReader reader)
        {
            // "*" bypasses the known-domain check.
            if (domainId == "*" || Data.ContainsKey(CreateDomainsKey(domainId)))
            {
                reader = _configurationManager.GetReader(domainId);
                return true;
            }

            reader = null!;
            return false;
        }

        /// <summary>
        /// A case-insensitive configuration path prefix used to recognise and strip section
        /// prefixes from keys.
        /// </summary>
        private readonly struct ConfigurationSection
        {
            private readonly string _path;

            public ConfigurationSection(string path)
            {
                if (string.IsNullOrEmpty(path))
                {
                    throw new ArgumentNullException(nameof(path));
                }

                _path = path;
            }

            public bool IsParentTo(string key, out string relativePath)
            {
                // Requires a delimiter right after the prefix. For example, "Domains:x" matches
                // the "Domains" section but "DomainsX" does not, and "Domains" alone does not
                // match either.
                if (key.Length > _path.Length &&
                    key.StartsWith(_path, StringComparison.OrdinalIgnoreCase) &&
                    key[_path.Length].ToString() == ConfigurationPath.KeyDelimiter)
                {
                    relativePath = key[(_path.Length + 1)..];
                    return true;
                }

                relativePath = null!;
                return false;
            }

            public bool IsParentTo(string key, out string[] relativePathSegments)
            {
                if (IsParentTo(key, out string? relativePath))
                {
                    relativePathSegments = relativePath.Split(ConfigurationPath.KeyDelimiter, StringSplitOptions.None);
                    return true;
                }

                relativePathSegments = null!;
                return false;
            }

            #region Equality

            public bool Equals(ConfigurationSection other)
            {
                return string.Equals(_path, other._path, StringComparison.OrdinalIgnoreCase);
            }

            public override bool Equals(object? obj)
            {
                if (obj is ConfigurationSection section)
                {
                    return Equals(section);
                }

                return false;
            }

            public override int GetHashCode()
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(_path);
            }

            public override string ToString()
            {
                return _path;
            }

            public static implicit operator string(ConfigurationSection section)
            {
                return section.ToString();
            }

            public static implicit operator ConfigurationSection(string key)
            {
                return new ConfigurationSection(key);
            }

            public static bool operator ==(ConfigurationSection section1, ConfigurationSection section2)
            {
                return string.Equals(section1._path, section2._path, StringComparison.OrdinalIgnoreCase);
            }

            public static bool operator !=(ConfigurationSection section1, ConfigurationSection section2)
            {
                return !(section1 == section2);
            }

            #endregion
        }
    }
}
