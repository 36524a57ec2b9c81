/*
 * Buffers configuration changes in memory and sends them to a source in one write per flush. Key
 * additions and removals go to one list and value additions and removals to another. Typed objects
 * are split into single values by the converter for their type, which calls back into this writer.
 * FlushAsync or DisposeAsync hands both lists, with the domain id, to the source and turns a
 * failed write into an exception listing the failed keys and items. After disposal, AddValue,
 * RemoveValue, the untyped RemoveValues and TryFlushAsync throw ObjectDisposedException.
 */
using System.Text;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Extensions;
using Velletec.MetaService.Client.Serialization;

namespace Velletec.MetaService.Client;

internal class ConfigurationWriter : IConfigurationWriter, IBufferedConfigurationKeys, IBufferedConfigurationItems, IBufferedSimpleConfigurationItems
{
    private readonly IConfigurationDomain _domain;
    private readonly IConfigurationSource _source;
    /// <summary>
    /// Pending key changes in call order; emptied by each TryFlushAsync that has something to send.
    /// </summary>
    private readonly IList<IModifiedConfigurationKey> _modifiedKeys;
    /// <summary>
    /// Pending value changes in call order; several entries for one key are all kept, not merged.
    /// </summary>
    private readonly IList<IModifiedConfigurationItem> _modifiedItems;
    private readonly ConfigurationSerializerOptions _serializerOptions;

    /// <summary>
    /// Set only after DisposeAsync has flushed successfully.
    /// </summary>
    private bool _disposed;

    public ConfigurationWriter(IConfigurationDomain domain, IConfigurationSource source)
    {
        _domain = domain ?? throw new ArgumentNullException(nameof(domain));
        _source = source ?? throw new ArgumentNullException(nameof(source));
        _modifiedItems = new List<IModifiedConfigurationItem>();
        _modifiedKeys = new List<IModifiedConfigurationKey>();

        _serializerOptions = new ConfigurationSerializerOptions();
    }

    public void AddKey(string key, ConfigurationValueType type, BindingType binding, bool hasCulture, ValueRealm valueRealm)
    {
        // Only queued; the key reaches the source at the next flush.
        _modifiedKeys.Add(new ModifiedConfigurationKey(ModifiedConfigurationAction.Added,
            new ConfigurationKey(key, type, binding, hasCulture, valueRealm)));
    }

    public void AddValue(Visibility visibility, string key, string value, bool overrideExisting, Culture culture = null)
    {
        ThrowIfDisposed();
        // Each raw value is queued as a String item, and overrideExisting and culture travel with
        // it to the source.
        var item = new ModifiedConfigurationItem(ModifiedConfigurationAction.Added,
            new ConfigurationItem(visibility, key, value, ConfigurationValueType.String), overrideExisting, culture);
        _modifiedItems.Add(item);
    }

    public void AddValues<T>(Visibility visibility, string rootKey, T obj, bool overrideExisting, Culture culture = null)
    {
        // A null object is rejected before any converter is looked up, so nothing is queued.
        if (obj == null)
            throw new ArgumentNullException(nameof(obj));

        var type = typeof(T);
        // A null or empty root key falls back to the key GetConfigurationKey derives from T.
        if (string.IsNullOrEmpty(rootKey))
            rootKey = type.GetConfigurationKey();

        var converter = _serializerOptions.GetConverter(type);
        // The converter splits obj into single values and queues them through this writer's own
        // buffering interfaces.
        converter.WriteObject(this, visibility, rootKey, obj, overrideExisting, culture);
    }

    public void RemoveKey(string key)
    {
        // A deletion needs only the key name, so the key is built from that alone.
        _modifiedKeys.Add(new ModifiedConfigurationKey(ModifiedConfigurationAction.Deleted, new ConfigurationKey(key)));
    }

    public void RemoveValue(string key, Culture culture = null)
    {
        ThrowIfDisposed();
        var item = new ModifiedConfigurationItem(ModifiedConfigurationAction.Deleted,
            new ConfigurationItem(key, ConfigurationValueType.String), culture);
        _modifiedItems.Add(item);
    }

    public void RemoveValues(string rootKey)
    {
        ThrowIfDisposed();
        // Queues a single deletion entry for the root key with an Undefined type, empty value and
        // Culture.Fallback, instead of one entry per stored value.
        var item = new ModifiedConfigurationItem(ModifiedConfigurationAction.Deleted,
            new ConfigurationItem(rootKey, string.Empty, ConfigurationValueType.Undefined), Culture.Fallback);
        _modifiedItems.Add(item);
    }

    public void RemoveValues<T>(string rootKey, T obj, Culture culture = null)
    {
        if (obj == null)
            throw new ArgumentNullException(nameof(obj));

        var type = typeof(T);
        if (string.IsNullOrEmpty(rootKey))
            rootKey = type.GetConfigurationKey();

        var converter = _serializerOptions.GetConverter(type);
        // The object goes through the same converter as AddValues, but via RemoveAddedValues, so
        // every value it would write becomes a deletion of that key and culture.
        converter.WriteObject(new RemoveAddedValues(this), Visibility.Hidden, rootKey, obj, false, culture);
    }

    private class RemoveAddedValues : BufferedSimpleConfigurationItemsDecorator
    {
        public RemoveAddedValues(IBufferedSimpleConfigurationItems items) : base(items)
        {
        }

        /// <summary>
        /// Ignores visibility, value and overrideExisting and queues a removal for the same key and
        /// culture instead.
        /// </summary>
        public override void AddValue(Visibility visibility, string key, string value, bool overrideExisting,
            Culture culture = null)
        {
            base.RemoveValue(key, culture);
        }
    }

    public async Task FlushAsync()
    {
        var (success, result) = await TryFlushAsync().ConfigureAwait(false);

        if (!success)
        {
            // The exception carries all key and item results, not only the failed ones, along with
            // the message.
            throw new ConfigurationWriterException(
                BuildFailureMessage(result),
                result.ModifiedKeyResults,
                result.ModifiedItemResults);
        }
    }

    private static string BuildFailureMessage(IConfigurationWriteResult result)
    {
        var failedKeys = result.ModifiedKeyResults.GetFailed().ToList();
        var failedItems = result.ModifiedItemResults.GetFailed().ToList();
        var totalFailed = failedKeys.Count + failedItems.Count;

        // Limiting detailed messages to avoid huge exception messages
        const int maxDetailedMessages = 25;

        // Fewer than 25 failures gives a per-entry message: 10 failed keys and 14 failed items
        // (24) are listed one by one, while 10 and 15 (25) give only the counts.
        if (totalFailed < maxDetailedMessages)
            return BuildDetailedFailureMessage(result, failedKeys, failedItems);

        return BuildSummaryFailureMessage(result, failedKeys, failedItems);
    }

    private static string BuildDetailedFailureMessage(IConfigurationWriteResult result, IList<IModifiedConfigurationKeyResult> failedKeys, IList<IModifiedConfigurationItemResult> failedItems)
    {
        var messageBuilder = new StringBuilder();

        AppendFailureSummary(messageBuilder, result, failedKeys.Count, failedItems.Count);

        if (failedKeys.Any())
            AppendFailedKeys(messageBuilder, failedKeys);

        if (failedItems.Any())
            AppendFailedItems(messageBuilder, failedItems);

        // TrimEnd drops the line break left after the last listed entry.
        return messageBuilder.ToString().TrimEnd();
    }

    private static string BuildSummaryFailureMessage(IConfigurationWriteResult result, IList<IModifiedConfigurationKeyResult> failedKeys, IList<IModifiedConfigurationItemResult> failedItems)
    {
        // Same sentence as AppendFailureSummary, counting failures against all results of the
        // write.
        return $"Failed to write modified " +
               $"({failedKeys.Count} of {result.ModifiedKeyResults.Count()} keys failed" +
               $" and {failedItems.Count} of {result.ModifiedItemResults.Count()} items failed).";
    }

    private static void AppendFailureSummary(StringBuilder messageBuilder, IConfigurationWriteResult result, int failedKeysCount, int failedItemsCount)
    {
        messageBuilder.Append($"Failed to write modified ");
        messageBuilder.Append($"({failedKeysCount} of {result.ModifiedKeyResults.Count()} keys failed");
        messageBuilder.Append($" and {failedItemsCount} of {result.ModifiedItemResults.Count()} items failed).");
    }

    private static void AppendFailedKeys(StringBuilder messageBuilder, IList<IModifiedConfigurationKeyResult> failedKeys)
    {
        // The empty line separates this section from the summary sentence or from the previous
        // section.
        messageBuilder.AppendLine();
        messageBuilder.AppendLine("Failed keys:");

        foreach (var kr in failedKeys)
        {
            messageBuilder.Append($"  - Key: {kr.Key.Key.Key}");
            // Entries without a message show only their key.
            if (!string.IsNullOrEmpty(kr.Message))
                messageBuilder.Append($", Message: {kr.Message}");

            messageBuilder.AppendLine();
        }
    }

    private static void AppendFailedItems(StringBuilder messageBuilder, IList<IModifiedConfigurationItemResult> failedItems)
    {
        messageBuilder.AppendLine();
        messageBuilder.AppendLine("Failed items:");

        foreach (var ir in failedItems)
        {
            messageBuilder.Append($"  - Key: {ir.Item.Item.Key}");
            if (!string.IsNullOrEmpty(ir.Message))
                messageBuilder.Append($", Message: {ir.Message}");

            messageBuilder.AppendLine();
        }
    }

    public Task<(bool success, IConfigurationWriteResult result)> TryFlushAsync()
    {
        ThrowIfDisposed();
        if (!_modifiedItems.Any() &&
            !_modifiedKeys.Any())
        {
            // With nothing buffered, the source is not called and an empty successful result is
            // returned.
            return Task.FromResult((true, ConfigurationWriteResult.Empty));
        }

        // The buffers are copied and cleared before the write, so changes queued afterwards go to
        // the next flush, and if this write fails its changes are not kept for another attempt.
        var modifiedKeys = new List<IModifiedConfigurationKey>(_modifiedKeys);
        _modifiedKeys.Clear();
        var modifiedItems = new List<IModifiedConfigurationItem>(_modifiedItems);
        _modifiedItems.Clear();

        // The source's result is returned unchanged; a false success flag here is what FlushAsync
        // turns into an exception.
        return _source.TryWriteConfigurationAsync(_domain.DomainId, modifiedKeys, modifiedItems);
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
            return;

        // If the flush throws, _disposed stays false, so the writer remains usable and a later
        // DisposeAsync flushes only what was queued since.
        await FlushAsync().ConfigureAwait(false);

        _disposed = true;
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
            throw new ObjectDisposedException(GetType().FullName);
    }
}
