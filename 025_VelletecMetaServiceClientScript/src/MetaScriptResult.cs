/*
 * Holds the data passed between parsing and installation. MetaScriptParser fills a
 * ScriptParseResult with KeyConfiguration entries for meta key changes, and with ItemConfiguration
 * entries for system values and for values grouped by domain. MetaScriptInstaller reads those
 * collections and returns a ScriptInstallerResult, which pairs the overall success flag with the
 * per-writer write results and can print them as a text summary. The configuration types have
 * internal constructors and get-only properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Script.ScriptConstants;

namespace Velletec.MetaService.Client.Script
{
    /// <summary>
    /// Success is false if any flush reported failure; SystemResult and DomainResults give the
    /// per-key and per-value outcomes.
    /// </summary>
    public sealed class ScriptInstallerResult
    {
        internal ScriptInstallerResult(bool success, IConfigurationWriteResult systemResult, IReadOnlyDictionary<string, IConfigurationWriteResult> domainResults)
        {
            Success = success;
            SystemResult = systemResult;
            DomainResults = domainResults;
        }

        public bool Success { get; }
        public IConfigurationWriteResult SystemResult { get; }
        public IReadOnlyDictionary<string, IConfigurationWriteResult> DomainResults { get; }

        /// <summary>
        /// Writes one box for the system writer, shown only when it reported any key or value
        /// results, then one box per domain with counts of values. {0,5} right-aligns each count in
        /// five characters, so 12 prints as "   12".
        /// </summary>
        public void WriteTo(TextWriter writer)
        {
            // Anything whose status is not Succeeded counts as a failure.
            if (SystemResult.ModifiedKeyResults.Any() || SystemResult.ModifiedItemResults.Any())
            {
                int created = SystemResult.ModifiedKeyResults.Count(k => k.Status == ModifiedConfigurationStatus.Succeeded);
                int failed = SystemResult.ModifiedKeyResults.Count(k => k.Status != ModifiedConfigurationStatus.Succeeded);

                int itemsCreated = SystemResult.ModifiedItemResults.Count(k => k.Status == ModifiedConfigurationStatus.Succeeded);
                int itemsFailed = SystemResult.ModifiedItemResults.Count(k => k.Status != ModifiedConfigurationStatus.Succeeded);

                writer.WriteLine("---------------------------------------------");
                writer.WriteLine("| System installation                       |");
                writer.WriteLine("|                                           |");
                writer.WriteLine("|           Meta keys                       |");
                writer.WriteLine("| Successful saves/updates:        {0,5}     |", created);
                writer.WriteLine("| Failures during saves/updates:  {0,5}     |", failed);
                writer.WriteLine("|      Configuration values                 |");
                writer.WriteLine("| Successful saves/updates:        {0,5}     |", itemsCreated);
                writer.WriteLine("| Failures during saves/updates:  {0,5}     |", itemsFailed);
                writer.WriteLine("---------------------------------------------");
            }

            if (DomainResults.Count > 0)
            {
                foreach (var (domain, domainResult) in DomainResults)
                {
                    int created = domainResult.ModifiedItemResults.Count(k => k.Status == ModifiedConfigurationStatus.Succeeded);
                    int failed = domainResult.ModifiedItemResults.Count(k => k.Status != ModifiedConfigurationStatus.Succeeded);

                    writer.WriteLine();
                    writer.WriteLine("---------------------------------------------");
                    // Names shorter than 30 characters are padded to keep the right border
                    // aligned; longer names are not cut and push the border out.
                    writer.WriteLine("| Domain: {0}    |", domain.PadRight(30));
                    writer.WriteLine("|                                           |");
                    writer.WriteLine("|      Configuration values                 |");
                    writer.WriteLine("| Successful saves/updates:        {0,5}     |", created);
                    writer.WriteLine("| Failures during saves/updates:  {0,5}     |", failed);
                    writer.WriteLine("---------------------------------------------");
                }
            }
        }
    }

    public sealed class KeyConfiguration
    {
        /// <summary>
        /// Used for key removals: the type is Undefined, the binding is its default, there is no
        /// culture and the realm is System. The installer reads only Key for a removal.
        /// </summary>
        internal KeyConfiguration(KeyAction action, string key)
            : this(action, key, ConfigurationValueType.Undefined, default(BindingType), false, ValueRealm.System)
        { }

        internal KeyConfiguration(KeyAction action, string key, ConfigurationValueType type, BindingType binding, bool hasCulture, ValueRealm valueRealm)
        {
            Action = action;
            Key = key;
            Type = type;
            Binding = binding;
            HasCulture = hasCulture;
            ValueRealm = valueRealm;
        }

        public KeyAction Action { get; }
        public string Key { get; }
        public ConfigurationValueType Type { get; }
        public BindingType Binding { get; }
        public bool HasCulture { get; }
        public ValueRealm ValueRealm { get; }
    }

    public sealed class ItemConfiguration
    {
        /// <summary>
        /// Builds the stored item from a committed pending value, mapping the script visibility to
        /// the abstraction enum.
        /// </summary>
        internal ItemConfiguration(MultiLineState multiLineState)
            : this(multiLineState.Action, multiLineState.Key, multiLineState.Value, multiLineState.Culture, multiLineState.Visibility.ToAbstractionEnum())
        { }

        /// <summary>
        /// Used for removals, which carry no value and have visibility Hidden.
        /// </summary>
        internal ItemConfiguration(ItemAction action, string key, Culture culture)
            : this(action, key, null, culture, Visibility.Hidden)
        { }

        internal ItemConfiguration(ItemAction action, string key, string value, Culture culture, Visibility visibility)
        {
            Action = action;
            Key = key;
            Value = value;
            Culture = culture;
            Visibility = visibility;
        }

        public ItemAction Action { get; }
        public string Key { get; }
        public string Value { get; }
        public Culture Culture { get; }
        public Visibility Visibility { get; }
    }

    /// <summary>
    /// Collects one script's changes in parse order: key changes, system values, and values per
    /// domain. The public properties expose the internal collections themselves, not copies.
    /// </summary>
    public sealed class ScriptParseResult
    {
        /// <summary>
        /// _currentDomain and _currentDomainConfigurations cache the list last added to, so
        /// consecutive items for the same domain skip the dictionary lookup.
        /// </summary>
        private string _currentDomain;
        private List<ItemConfiguration> _currentDomainConfigurations;

        private readonly List<KeyConfiguration> _keyConfigurations;
        private readonly List<ItemConfiguration> _systemItemConfigurations;
        private readonly Dictionary<string, IEnumerable<ItemConfiguration>> _domainItemConfigurations;

        internal ScriptParseResult(string source)
        {
            _keyConfigurations = new List<KeyConfiguration>();
            _systemItemConfigurations = new List<ItemConfiguration>();
            _domainItemConfigurations = new Dictionary<string, IEnumerable<ItemConfiguration>>();
            Source = source;
        }

        public string Source { get; }
        public IEnumerable<KeyConfiguration> KeyConfigurations => _keyConfigurations;
        public IEnumerable<ItemConfiguration> SystemItemConfigurations => _systemItemConfigurations;
        public IReadOnlyDictionary<string, IEnumerable<ItemConfiguration>> DomainItemConfigurations => _domainItemConfigurations;

        internal void AddSystemConfiguration(KeyConfiguration configurationKey)
        {
            _keyConfigurations.Add(configurationKey);
        }

        internal void AddDomainConfiguration(string domainId, ItemConfiguration configurationItem)
        {
            // Domain names compare by ordinal string equality, so "A" and "a" get separate lists.
            // A domain seen again after another one reuses its existing list: items for A, B, A
            // give A two items in script order and B one.
            if (_currentDomain != domainId)
            {
                _currentDomain = domainId;
                // The cast in the else branch holds because every value stored in the dictionary
                // is a List created just below.
                if (!_domainItemConfigurations.TryGetValue(domainId, out IEnumerable<ItemConfiguration> currentDomainConfigurations))
                {
                    _currentDomainConfigurations = new List<ItemConfiguration>();
                    _domainItemConfigurations[domainId] = _currentDomainConfigurations;
                }
                else
                    _currentDomainConfigurations = (List<ItemConfiguration>)currentDomainConfigurations;
            }

            _currentDomainConfigurations.Add(configurationItem);
        }

        internal void AddSystemConfiguration(ItemConfiguration configurationItem)
        {
            _systemItemConfigurations.Add(configurationItem);
        }
    }
}
