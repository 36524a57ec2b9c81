/*
 * Maps a class onto configuration keys, one child key per public instance property. Reading
 * creates an instance and fills each writable property whose key exists, using the converter
 * GetConverter chooses for that property; writing walks the readable properties and hands each
 * value to its converter. Properties with ConfigurationIgnoreAttribute are skipped both ways, and
 * the ItemIdentityAttribute property is never stored under a key of its own, since the collection
 * converter puts it into the item key.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Extensions;
using System;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    internal class ObjectConverter<T> : ConfigurationConverter<T>
    {
        private readonly ConfigurationSerializerOptions _options;

        public ObjectConverter(ConfigurationSerializerOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public override async Task<T> ReadAsync(ISimpleConfigurationReader reader, IConfigurationItem item)
        {
            var name = TypeToConvert.FullName ?? throw new ArgumentNullException(nameof(TypeToConvert));

            // Assembly.CreateInstance with just a name uses the type's public parameterless
            // constructor.
            var objInstance = TypeToConvert.Assembly.CreateInstance(name);

            var properties = TypeToConvert.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

            foreach (var property in properties)
            {
                if (!property.CanWrite || property.TryGetCustomAttribute(out ConfigurationIgnoreAttribute _))
                {
                    continue;
                }

                if (property.TryGetCustomAttribute(out ItemIdentityAttribute _))
                {
                    // The identity property is filled from the item's Name, not read from a child
                    // key.
                    property.SetValue(objInstance, item.Name);
                    continue;
                }

                var key = property.GetConfigurationKey();
                // Example: item key "painting.Mona_Lisa" and property key "Artist" give
                // "painting.Mona_Lisa.Artist"; an empty item key leaves just "Artist".
                key = string.IsNullOrEmpty(item.Key) ? key : $"{item.Key}.{key}";
                (var success, var configItem) = await reader.TryGetItemAsync(key).ConfigureAwait(false);

                // When the key is absent, the property keeps whatever value the constructor gave
                // it.
                if (success)
                {
                    var converter = _options.GetConverter(property);
                    var obj = await converter.ReadAsObjectAsync(reader, configItem).ConfigureAwait(false);
                    property.SetValue(objInstance, obj);
                }
            }

            return (T)objInstance!;
        }

        protected override void Write(IBufferedSimpleConfigurationItems items, Visibility visibility, string key, T? obj, bool overrideExisting, Culture? culture = null)
        {
            if (obj == null)
            {
                // A null object writes nothing and removes nothing under the key.
                return;
            }

            // Uses the runtime type, so the properties of a derived instance are written even when
            // T is its base type.
            var type = obj.GetType();

            var properties = type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

            foreach (var property in properties)
            {
                if (!property.CanRead || property.TryGetCustomAttribute(out ConfigurationIgnoreAttribute _))
                {
                    continue;
                }

                if (property.TryGetCustomAttribute(out ItemIdentityAttribute _))
                {
                    continue;
                }

                var converter = _options.GetConverter(property);

                var propertyKey = property.GetConfigurationKey();

                propertyKey = string.IsNullOrEmpty(key) ? propertyKey : $"{key}.{propertyKey}";
                var value = property.GetValue(obj);

                converter.WriteObject(items, visibility, propertyKey, value, overrideExisting, culture);
            }
        }
    }
}
