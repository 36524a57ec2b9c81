/*
 * Base for collection converters: reading gathers the sub-items under a key, converts each with
 * the element type's converter and passes the list to Convert for the concrete collection shape.
 * Writing removes everything under the key, then writes each element under a child key. Child keys
 * use the element's identity when TElement has a public instance property marked with
 * ItemIdentityAttribute, and 1-based positions otherwise. The identity property is looked up once
 * per converter instance.
 */
using Velletec.MetaService.Client.Abstractions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    internal abstract class AbstractEnumerableConverter<TEnumerable, TElement> : ConfigurationConverter<TEnumerable>
        where TEnumerable : IEnumerable
    {
        private readonly ConfigurationSerializerOptions _options;
        private readonly PropertyInfo? _itemIdentityProperty; // Cache the identity property if one exists

        /// <summary>
        /// Called once per read with the fully converted element list.
        /// </summary>
        protected abstract TEnumerable Convert(List<TElement> list);

        protected AbstractEnumerableConverter(ConfigurationSerializerOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _itemIdentityProperty = GetItemIdentityProperty();
        }

        public override async Task<TEnumerable> ReadAsync(ISimpleConfigurationReader reader, IConfigurationItem item)
        {
            var list = new List<TElement>();

            (var success, var items) = await reader.TryGetItemsAsync(item.Key).ConfigureAwait(false);

            // A failed lookup yields an empty collection, not null or an exception.
            if (!success)
            {
                return Convert(list);
            }

            // Resolved once per read and reused for every sub-item.
            var itemConverter = _options.GetConverter(typeof(TElement));

            foreach (var subItem in items)
            {
                // Sub-items are converted in the order the reader returns them, and each result is
                // cast to TElement.
                list.Add((TElement)await itemConverter.ReadAsObjectAsync(reader, subItem).ConfigureAwait(false));
            }

            return Convert(list);
        }

        protected override void Write(IBufferedSimpleConfigurationItems items, Visibility visibility, string key, TEnumerable? values, bool overrideExisting, Culture? culture = null)
        {
            // A null collection only clears the entries under the key and writes no elements.
            if (values == null)
            {
                items.RemoveValues(key);
                return;
            }

            var itemConverter = _options.GetConverter(typeof(TElement));

            // Both write modes clear the existing entries under the key first, so an item
            // dropped from the collection is not left stored.
            items.RemoveValues(key);

            if (_itemIdentityProperty is not null)
            {
                WriteWithIdentityKeys(items, visibility, key, values, itemConverter, overrideExisting, culture);
                return;
            }

            WriteWithIndexKeys(items, visibility, key, values, itemConverter, overrideExisting, culture);
        }

        private void WriteWithIdentityKeys(
            IBufferedSimpleConfigurationItems items,
            Visibility visibility,
            string key,
            TEnumerable values,
            ConfigurationConverter itemConverter,
            bool overrideExisting,
            Culture? culture)
        {
            foreach (var value in values)
            {
                // Get and validate the identity value - this enforces the mandatory Name convention
                string identityValue = GetAndValidateIdentityValue(value);

                // Write as individual property at root level: {key}.{identityValue}
                // This creates: painting.Mona_Lisa, not painting.1.Mona_Lisa or painting.0.Mona_Lisa
                var itemKey = $"{key}.{identityValue}";
                itemConverter.WriteObject(items, visibility, itemKey, value, overrideExisting, culture);
            }
        }

        /// <summary>
        /// The identity must be non-null, non-empty and identical (ordinal comparison) to what
        /// MetaKey.ToSafeKeyPart returns for it; otherwise the write throws and the message shows
        /// the safe form.
        /// </summary>
        private string GetAndValidateIdentityValue(object? value)
        {
            var identityValue = _itemIdentityProperty!.GetValue(value)?.ToString();

            if (string.IsNullOrEmpty(identityValue))
            {
                throw new InvalidOperationException(
                    $"Item identity property '{_itemIdentityProperty.Name}' on type '{typeof(TElement).Name}' " +
                    $"returned null or empty value. All items must have a valid identity value.");
            }

            // Validate the identity value is safe for use as a configuration key part
            var safeIdentityValue = MetaKey.ToSafeKeyPart(identityValue);
            if (!string.Equals(identityValue, safeIdentityValue, StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    $"Item identity value '{identityValue}' contains invalid characters for use as a configuration key part. " +
                    $"The identity property '{_itemIdentityProperty.Name}' on type '{typeof(TElement).Name}' must only contain " +
                    $"letters, numbers, hyphens, and underscores. Safe equivalent would be: '{safeIdentityValue}'");
            }

            return identityValue;
        }

        private static void WriteWithIndexKeys(
            IBufferedSimpleConfigurationItems items,
            Visibility visibility,
            string key,
            TEnumerable values,
            ConfigurationConverter itemConverter,
            bool overrideExisting,
            Culture? culture)
        {
            // Example: three elements under key "items" are written to items.1, items.2 and
            // items.3.
            var index = 1;  // 1-based indexing
            foreach (var value in values)
            {
                itemConverter.WriteObject(items, visibility, $"{key}.{index++}", value, overrideExisting, culture);
            }
        }

        /// <summary>
        /// With more than one marked property, the pick follows reflection's unspecified property
        /// order.
        /// </summary>
        private static PropertyInfo? GetItemIdentityProperty()
        {
            return typeof(TElement)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.GetCustomAttribute<ItemIdentityAttribute>() != null);
        }
    }
}
