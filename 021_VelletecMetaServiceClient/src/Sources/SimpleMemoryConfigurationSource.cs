/*
 * Keeps configuration keys, per-domain configuration items and per-user values in memory, and
 * serves them through the configuration source interfaces. Every public read and write runs under
 * one lock, so the key definitions, the item stores and the user dictionary change together. A
 * write runs in two passes: key definitions first, then items. Items are checked against the key
 * definitions as they stand after the first pass, including each key's type, whether it belongs to
 * a list, and which realm (system or domain) may hold a value. Items stored under "*" act as
 * system values, and domain items in the shared realm depend on them.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Extensions;
using Velletec.MetaService.Client.Options;
using System.Globalization;

namespace Velletec.MetaService.Client.Sources;

internal class SimpleMemoryConfigurationSource : IConfigurationSource, IUserConfigurationSource
{
    #region Declarations

    /// <summary>
    /// Domains reported to callers. The "*" system domain is removed from this set even when the
    /// given domains contain it.
    /// </summary>
    private readonly ConfigurationDomains.Builder _domainsBuilder;
    /// <summary>
    /// Item stores keyed by domain id. "*" is added here so system values can be stored and looked
    /// up, although it is never listed as a domain.
    /// </summary>
    private readonly DomainsConfigurationItems.Builder _domainsItemsBuilder;
    /// <summary>
    /// Key definitions shared by all domains. An item can only be written once a definition
    /// matching it exists here.
    /// </summary>
    private readonly ConfigurationKeys.Builder _keysBuilder;
    private readonly IDictionary<string, string> _userConfigurations;
    /// <summary>
    /// Serializes every public read and write. The private helpers are only reached while it is
    /// held.
    /// </summary>
    private readonly object _sync = new();

    #endregion

    #region Constructors

    /// <summary>
    /// A null argument means no domains, so the source starts with only the "*" item store.
    /// </summary>
    public SimpleMemoryConfigurationSource(IConfigurationDomains? basedOnDomains = null)
    {
        if(basedOnDomains == null)
        {
            basedOnDomains = ConfigurationDomains.Empty;
        }

        _domainsBuilder = new ConfigurationDomains.Builder(basedOnDomains).Remove(SystemDomainId);
        _domainsItemsBuilder = new DomainsConfigurationItems.Builder(basedOnDomains).Add(SystemDomainId);
        _keysBuilder = new ConfigurationKeys.Builder();
        _userConfigurations = new Dictionary<string, string>();
    }

    /// <summary>
    /// Turns each configured domain id into a domain and hands the built set to the other
    /// constructor.
    /// </summary>
    public SimpleMemoryConfigurationSource(IMemorySourceOptions? memorySourceOptions)
        : this(new ConfigurationDomains.Builder().AddRange(memorySourceOptions?.DomainIds.Select(d => new ConfigurationDomain(d)))
            .Build())
    {
    }

    #endregion


    #region Properties

    private static string SystemDomainId => "*";

    #endregion


    #region User Implementations

    /// <inheritdoc />
    public Task<string> GetUserConfigurationAsync(string domainId, string userId, string context, string key)
    {
        // A missing entry yields an empty string, so a caller cannot tell an unset value from one
        // set to empty.
        lock(_sync)
        {
            var userConfigurationsKey = CreateUserConfigurationsKey(domainId, userId, context, key);
            _userConfigurations.TryGetValue(userConfigurationsKey, out var value);
            return Task.FromResult(value ?? string.Empty);
        }
    }

    /// <inheritdoc />
    public Task SetUserConfigurationAsync(string domainId, string userId, string context, string key, string value)
    {
        lock(_sync)
        {
            var userConfigurationsKey = CreateUserConfigurationsKey(domainId, userId, context, key);
            // Null is stored as an empty string, the same value a read of a missing entry returns.
            _userConfigurations[userConfigurationsKey] = value ?? string.Empty;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Joins the parts with underscores in the order domain, context, user, key. For example,
    /// domain "d1", user "u7", context "ctx" and key "k" give "d1_ctx_u7_k".
    /// </summary>
    private static string CreateUserConfigurationsKey(string domainId, string userId, string context, string key)
    {
        return $"{domainId}_{context}_{userId}_{key}";
    }

    #endregion


    #region IReadOnlyConfigurationSource Implementations

    /// <inheritdoc />
    public Task<IConfigurationDomains> GetAllConfigurationDomainsAsync()
    {
        lock(_sync)
        {
            // Builds a fresh domains set from the builder on every call.
            return Task.FromResult(_domainsBuilder.Build());
        }
    }

    public Task<IConfigurationItems> GetConfigurationItemsAsync(string domainId, string key, CultureInfo? culture, int depth)
    {
        lock(_sync)
        {
            // An unknown domain id yields empty items rather than failing. A known one is narrowed
            // to the subtree at key, down to the given depth, and built against the current key
            // definitions.
            return Task.FromResult<IConfigurationItems>(_domainsItemsBuilder.TryGetValue(domainId, out var domainItems)
                ? domainItems.BuildUpon().FromKey(key, depth).Build(_keysBuilder.Build())
                : ConfigurationItems.Empty);
        }
    }

    /// <inheritdoc />
    public Task<IDomainsConfigurationItems> GetDomainsConfigurationItemsAsync(IConfigurationDomains domains, string key, CultureInfo? culture, int depth)
    {
        lock(_sync)
        {
            // Keeps only the requested domains' items, narrowed the same way as for a single
            // domain.
            return Task.FromResult<IDomainsConfigurationItems>(_domainsItemsBuilder.BuildUpon().Keep(domains).FromKey(key, depth).Build(_keysBuilder.Build()));
        }
    }

    public async Task<(bool Succeeded, IConfigurationDomain? Domain)> TryGetConfigurationDomainAsync(string domainId)
    {
        // Goes through GetAllConfigurationDomainsAsync, so "*" is never found here.
        var domains = await GetAllConfigurationDomainsAsync().ConfigureAwait(false);
        return (domains.TryGetValue(domainId, out var domain), domain);
    }

    /// <inheritdoc />
    public Task<(bool Succeeded, IConfigurationWriteResult? WriteResult)> TryWriteConfigurationAsync(string domainId, IEnumerable<IModifiedConfigurationKey> modifiedKeys,
        IEnumerable<IModifiedConfigurationItem> modifiedItems)
    {
        // Null counts as no items. The sequence is copied to a list before the lock is taken.
        modifiedItems = (modifiedItems ?? Enumerable.Empty<IModifiedConfigurationItem>()).ToList();

        lock(_sync)
        {
            // An unknown domain rejects the whole request. Every key and item is reported failed
            // and nothing is written, not even key definitions, which are shared across domains.
            if(!_domainsItemsBuilder.TryGetValue(domainId, out var domainItems))
            {
                return Task.FromResult((false,
                    (IConfigurationWriteResult)new ConfigurationWriteResult(modifiedKeys.Select(ModifiedConfigurationKeyExtensions.ToFailedResult),
                        modifiedItems.Select(ModifiedConfigurationItemExtensions.ToFailedResult))));
            }

            // Keys are written before items because item validation looks up definitions in
            // _keysBuilder. That order lets one request add a key and an item for it together.
            var keysResult = WriteKeys(modifiedKeys).ToList();
            var itemsResult = WriteItems(domainId, domainItems, modifiedItems).ToList();
            // Success needs zero failures in both lists. Writes that passed are kept even when
            // others fail, so a false result can still leave partial changes.
            var succeeded = keysResult.GetFailedCount() == 0 && itemsResult.GetFailedCount() == 0;

            return Task.FromResult((succeeded, (IConfigurationWriteResult)new ConfigurationWriteResult(keysResult, itemsResult)));
        }
    }

    /// <summary>
    /// Handles keys in input order and returns one result per key. Actions other than added,
    /// modified or deleted are reported failed and leave the definitions untouched.
    /// </summary>
    private IEnumerable<IModifiedConfigurationKeyResult> WriteKeys(IEnumerable<IModifiedConfigurationKey> modifiedKeys)
    {
        List<IModifiedConfigurationKeyResult> result = [];

        foreach(var modifiedKey in modifiedKeys)
        {
            var modifiedKeyResult = modifiedKey.Action switch
            {
                ModifiedConfigurationAction.Added or ModifiedConfigurationAction.Modified => AddOrUpdateKey(modifiedKey),
                ModifiedConfigurationAction.Deleted => DeletedKey(modifiedKey),
                _ => modifiedKey.ToFailedResult()
            };

            result.Add(modifiedKeyResult);
        }

        return result;
    }
    
    /// <summary>
    /// Same as WriteKeys, for the items of one domain. The results keep the input order.
    /// </summary>
    private IEnumerable<IModifiedConfigurationItemResult> WriteItems(string domainId, ConfigurationItems.Builder domainItems,
        IEnumerable<IModifiedConfigurationItem> modifiedItems)
    {
        List<IModifiedConfigurationItemResult> result = [];

        foreach(var modifiedItem in modifiedItems)
        {
            var modifiedItemResult = modifiedItem.Action switch
            {
                ModifiedConfigurationAction.Added or ModifiedConfigurationAction.Modified => AddOrUpdateItem(domainId, domainItems, modifiedItem),
                ModifiedConfigurationAction.Deleted => DeletedItem(domainItems, modifiedItem),
                _ => modifiedItem.ToFailedResult()
            };

            result.Add(modifiedItemResult);
        }

        return result;
    }

    /// <summary>
    /// The first failing check decides the message. A list key must not itself end in ".n" and may
    /// not use the shared system-and-domain realm. A key inside a list needs its enclosing list key
    /// to be defined already, and a member of a domain-realm list must be domain-realm too. A key
    /// that passes is added to the definitions.
    /// </summary>
    private IModifiedConfigurationKeyResult AddOrUpdateKey(IModifiedConfigurationKey modifiedKey)
    {
        var key = modifiedKey.Key;

        if(key.Type == ConfigurationValueType.List)
        {
            if(key.Key.EndsWith(".n", StringComparison.OrdinalIgnoreCase))
            {
                return modifiedKey.ToFailedResult("Failure - [MSR-?] ValidateTypeList");
            }

            if(key.ValueRealm == ValueRealm.SystemAndDomain)
            {
                return modifiedKey.ToFailedResult("Failure - [MSR-27]");
            }
        }

        if(key.IsPartOfList())
        {
            if(!FindFirstListKey(key, out var listKey))
            {
                return modifiedKey.ToFailedResult("Failure - [MSR-80]");
            }

            if(listKey.ValueRealm == ValueRealm.Domain &&
               key.ValueRealm != ValueRealm.Domain)
            {
                return modifiedKey.ToFailedResult("Failure - [MSR-77]");
            }
        }

        _keysBuilder.Add(modifiedKey);
        return modifiedKey.ToSucceededResult("OK - Adding key.");
    }

    /// <summary>
    /// Besides the definition, this removes every item, in every domain including "*", that
    /// IsKeyEqualsOrDescendantOf matches against the deleted key. It reports success in every case.
    /// </summary>
    private IModifiedConfigurationKeyResult DeletedKey(IModifiedConfigurationKey modifiedKey)
    {
        _keysBuilder.Remove(modifiedKey);
        foreach(var (_, domainItems) in _domainsItemsBuilder)
        {
            foreach(var item in domainItems.Values.Where(x => x.IsKeyEqualsOrDescendantOf(modifiedKey.Key.Key)))
            {
                domainItems.Remove(item);
            }
        }

        return modifiedKey.ToSucceededResult("OK - Deleting key.");
    }

    private IModifiedConfigurationItemResult AddOrUpdateItem(string domainId, ConfigurationItems.Builder domainItems, IModifiedConfigurationItem modifiedItem)
    {
        if(!ValidateItemKey(modifiedItem, out var key, out var failedResult))
        {
            return failedResult;
        }

        if(!ValidateItemValue(domainId, key, modifiedItem, out failedResult))
        {
            return failedResult;
        }

        // Without OverrideExisting an existing item is left unchanged, yet the result below still
        // reports success.
        if(modifiedItem.OverrideExisting ||
                !domainItems.ContainsKey(modifiedItem.Item.Key))
        {
            domainItems.Add(modifiedItem.Item);
        }

        return modifiedItem.ToSucceededResult("OK - Adding item.");
    }

    /// <summary>
    /// The item's key definition must exist. For list and node keys, the item and every item
    /// IsKeyEqualsOrDescendantOf matches are removed; for other types only the item itself is
    /// removed.
    /// </summary>
    private IModifiedConfigurationItemResult DeletedItem(ConfigurationItems.Builder domainItems, IModifiedConfigurationItem modifiedItem)
    {
        var item = modifiedItem.Item;

        if(!_keysBuilder.TryGetValue(item, out var key))
        {
            return modifiedItem.ToResult(ModifiedConfigurationStatus.Failed, "Failure - [MSR-99]");
        }

        if(key.Type == ConfigurationValueType.List ||
           key.Type == ConfigurationValueType.Node)
        {
            // Matches are copied to a list first so items can be removed while walking them.
            foreach(var childItem in domainItems.Values.Where(x => x.IsKeyEqualsOrDescendantOf(item.Key)).ToList())
            {
                domainItems.Remove(childItem);
            }

            return modifiedItem.ToSucceededResult("OK - Deleting item.");
        }

        domainItems.Remove(modifiedItem.Item);
        return modifiedItem.ToSucceededResult("OK - Deleting item.");
    }

    /// <summary>
    /// Item keys must be concrete: an empty key, or one with a "*" or "n" part such as "a.n.b" or
    /// "a.*", is rejected before the definition lookup. On failure key is left null.
    /// </summary>
    private bool ValidateItemKey(IModifiedConfigurationItem modifiedItem, out IConfigurationKey key, out IModifiedConfigurationItemResult failedResult)
    {
        key = null!;
        failedResult = null!;

        var item = modifiedItem.Item;

        if(string.IsNullOrEmpty(item.Key) ||
           item.Key.Contains(".*.") ||
           item.Key.Contains(".n.") ||
           item.Key.EndsWith(".*") ||
           item.Key.EndsWith(".n"))
        {
            failedResult = modifiedItem.ToFailedResult("Failure - [MSR-89]");
            return false;
        }

        if(!_keysBuilder.TryGetValue(item, out key))
        {
            failedResult = modifiedItem.ToResult(ModifiedConfigurationStatus.Failed, "Failure - [MSR-33]");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks the value first, then which domain may hold it. Values over 4000 characters fail.
    /// Bool, DateTime and Int keys need a value their TryParse accepts, with DateTime parsed in the
    /// current culture. List and node keys must carry an empty value, and other types pass
    /// unchecked.
    /// </summary>
    private bool ValidateItemValue(string domainId, IConfigurationKey key, IModifiedConfigurationItem modifiedItem, out IModifiedConfigurationItemResult failedResult)
    {
        var item = modifiedItem.Item;

        if(item.Value.Length > 4000)
        {
            failedResult = modifiedItem.ToFailedResult(item.Key + " value can not be greater than 4000 characters.");
            return false;
        }

        switch(key.Type)
        {
            case ConfigurationValueType.Bool when !bool.TryParse(item.Value, out var _):
                failedResult = modifiedItem.ToFailedResult("Failure - [MSR-35]");
                return false;
            case ConfigurationValueType.DateTime when !DateTime.TryParse(item.Value, out var _):
                failedResult = modifiedItem.ToFailedResult("Failure - [MSR-35]");
                return false;
            case ConfigurationValueType.Int when !int.TryParse(item.Value, out var _):
                failedResult = modifiedItem.ToFailedResult("Failure - [MSR-35]");
                return false;
            case ConfigurationValueType.List or ConfigurationValueType.Node when !string.IsNullOrEmpty(item.Value):
                failedResult = modifiedItem.ToFailedResult("Failure - [MSR-45]");
                return false;
        }

        // Decides which realm rules below apply: those for the system domain or those for any
        // other domain.
        var isSystem = ConfigurationDomain.IsSystem(domainId);

        // Inside a list, the enclosing list key's realm decides. A system-realm list takes values
        // in a non-system domain only for members in the shared realm whose system value already
        // exists. A domain-realm list takes none in the system domain. The member's own realm is
        // consulted only for system-realm lists.
        if(key.IsPartOfList())
        {
            if(!FindFirstListKey(key, out var listKey))
            {
                failedResult = modifiedItem.ToFailedResult("Failure - [MSR-80]");
                return false;
            }

            switch(listKey.ValueRealm)
            {
                case ValueRealm.System when !isSystem:
                    if(key.ValueRealm == ValueRealm.SystemAndDomain)
                    {
                        if(ExistsSystemValue(item)) break;

                        failedResult = modifiedItem.ToResult(ModifiedConfigurationStatus.Failed, "Failure - [MSR-30] [MSR-31] [MSR-79]");
                        return false;
                    }

                    failedResult = modifiedItem.ToFailedResult("Failure - [MSR-30] [MSR-31] [MSR-79]");
                    return false;
                case ValueRealm.Domain when isSystem:
                    failedResult = modifiedItem.ToFailedResult("Failure - [MSR-30] [MSR-31] [MSR-79]");
                    return false;
            }

            failedResult = null!;
            return true;
        }

        // Outside lists the key's own realm decides. System keys are allowed only in the system
        // domain and domain keys only outside it. Shared keys are allowed anywhere in the system
        // domain, but elsewhere only once "*" holds a non-empty value for the same item key.
        switch(key.ValueRealm)
        {
            case ValueRealm.System when !isSystem:
            case ValueRealm.Domain when isSystem:
                failedResult = modifiedItem.ToFailedResult("Failure - [MSR-36] [MSR-37] [MSR-82]");
                return false;
            case ValueRealm.SystemAndDomain:
                if(isSystem || ExistsSystemValue(item)) break;

                failedResult = modifiedItem.ToResult(ModifiedConfigurationStatus.Failed, "Failure - [MSR-36] [MSR-37] [MSR-82]");
                return false;
        }

        failedResult = null!;
        return true;
    }

    /// <summary>
    /// True only if the "*" store has an item with the same key and a non-empty value. For example,
    /// a domain write to "x.y" in the shared realm passes only after "*" holds "x.y" with value
    /// "5".
    /// </summary>
    private bool ExistsSystemValue(IConfigurationItem item)
    {
        IConfigurationItem? systemItem = null;

        _domainsItemsBuilder.TryGetValue(SystemDomainId, out var systemDomainsItems);
        systemDomainsItems?.TryGetValue(item.Key, out systemItem);

        return !string.IsNullOrEmpty(systemItem?.Value);
    }

    /// <summary>
    /// Index of the last ".n" that is a whole key part, so "a.n.nested.n.b" gives the second one and
    /// ".nested" alone never matches.
    /// </summary>
    private static int GetLastListPartIndex(string key)
        => key.EndsWith(".n", StringComparison.OrdinalIgnoreCase)
            ? key.Length - 2
            : key.LastIndexOf(".n.", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Finds the innermost enclosing list: the prefix before the last ".n" part, which must be a
    /// defined key of List type. For example, "a.n.b" gives "a", and "a.n.nested.n.b" gives
    /// "a.n.nested".
    /// </summary>
    private bool FindFirstListKey(IConfigurationKey key, out IConfigurationKey listKey)
    {
        if(key.IsPartOfList())
        {
            var listKeyApproximation = key.Key.Substring(0, GetLastListPartIndex(key.Key));
            if(_keysBuilder.TryGetValue(listKeyApproximation, out listKey) && listKey.Type == ConfigurationValueType.List)
            {
                return true;
            }
        }

        listKey = null!;
        return false;
    }

    #endregion
}
