/*
 * Wraps the converter for a value type so that an empty stored value stands for null: reading
 * returns null for a null item or an empty Value and otherwise delegates, and writing stores an
 * empty string for null.
 */
using Velletec.MetaService.Client.Abstractions;
using System;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    internal class NullableConverter<T> : ConfigurationConverter<T?> where T : struct
    {
        private readonly ConfigurationConverter<T> _converter;

        public NullableConverter(ConfigurationConverter<T> converter)
        {
            _converter = converter ?? throw new ArgumentNullException(nameof(converter));
        }

        public override async Task<T?> ReadAsync(ISimpleConfigurationReader reader, IConfigurationItem item)
        {
            if (string.IsNullOrEmpty(item?.Value))
            {
                return null;
            }

            return await _converter.ReadAsync(reader, item).ConfigureAwait(false);
        }

        protected override void Write(IBufferedSimpleConfigurationItems items, Visibility visibility, string key, T? obj, bool overrideExisting, Culture? culture = null)
        {
            if (obj == null)
            {
                base.Write(items, visibility, key, string.Empty, overrideExisting, culture);
            }
            else
            {
                // A non-null value is unwrapped and written by the inner converter, so its stored
                // form matches that of the non-nullable type.
                _converter.WriteObject(items, visibility, key, obj.Value, overrideExisting, culture);
            }
        }
    }
}
