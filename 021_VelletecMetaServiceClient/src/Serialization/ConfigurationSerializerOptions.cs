/*
 * Resolves which ConfigurationConverter reads and writes a given property or type. Lookup runs in
 * a fixed order: a ConfigurationConverterAttribute on the property, then one on the type, then the
 * shared table of simple converters keyed by their TypeToConvert, then the factories in array
 * order. Factories receive this instance, so the converters they build call back into GetConverter
 * for element, underlying or property types. Simple converters are single static instances, while
 * factory-built converters are created anew on every lookup.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Extensions;
using Velletec.MetaService.Client.Serialization.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Velletec.MetaService.Client.Serialization
{
    internal class ConfigurationSerializerOptions
    {
        private static readonly Dictionary<Type, ConfigurationConverter> SimpleConverters;
        /// <summary>
        /// Order matters: ObjectConverterFactory accepts every type, so it must stay last, and
        /// EnumerableConverterFactory comes before it so collections are not treated as plain
        /// objects. string also implements IEnumerable, which is why the simple table is checked
        /// before any factory.
        /// </summary>
        private static readonly ConverterFactory[] ConverterFactories = new ConverterFactory[]
        {
             new NullableConverterFactory(),
             new EnumConverterFactory(),
             new EnumerableConverterFactory(),
             new ObjectConverterFactory()
        };

        static ConfigurationSerializerOptions()
        {
            // ToDictionary throws on a duplicate TypeToConvert, so adding a second converter for
            // an already covered type makes the static constructor fail, and with it every use of
            // this class.
            SimpleConverters = GetSimpleConverters().ToDictionary(x => x.TypeToConvert, x => x);
        }

        private static IEnumerable<ConfigurationConverter> GetSimpleConverters()
        {
            return new ConfigurationConverter[]
            {
                new BooleanConverter(),
                new DateTimeConverter(),
                new DoubleConverter(),
                new IntConverter(),
                new LongConverter(),
                new StringConverter(),
                new UriConverter()
            };
        }

        /// <summary>
        /// A converter attribute on the property wins over anything declared on the property's
        /// type; without one, resolution continues as for the bare property type.
        /// </summary>
        public ConfigurationConverter GetConverter(PropertyInfo propertyInfo)
        {
            var typeToConvert = propertyInfo.PropertyType;

            if (propertyInfo.TryGetCustomAttribute(out ConfigurationConverterAttribute converterAttribute)
                && TryGetConverterFromAttribute(converterAttribute, typeToConvert, out var converter))
            {
                return converter;
            }
            else
            {
                return GetConverter(typeToConvert);
            }
        }

        public ConfigurationConverter GetConverter(Type typeToConvert)
        {
            if (TryGetConverter(typeToConvert, out var converter))
            {
                return converter;
            }

            // Only reached when every matching factory returns null, because
            // ObjectConverterFactory accepts every type.
            throw new InvalidOperationException($"No converter is compatible with the type '{typeToConvert}'.");
        }

        private bool TryGetConverter(Type typeToConvert, out ConfigurationConverter converter)
        {
            // Get the from Type
            if (typeToConvert.TryGetCustomAttribute(out ConfigurationConverterAttribute converterAttribute)
                && TryGetConverterFromAttribute(converterAttribute, typeToConvert, out converter))
            {
                return true;
            }

            // then look up in the preset converters dictionary
            if (SimpleConverters.TryGetValue(typeToConvert, out converter))
            {
                return true;
            }

            // Then loop through the factories until we find a converter
            foreach (var factory in ConverterFactories)
            {
                if (factory.CanConvert(typeToConvert))
                {
                    converter = factory.CreateConverter(typeToConvert, this);

                    if (converter != null)
                        return true;
                }
            }

            return false;
        }

        private static bool TryGetConverterFromAttribute(ConfigurationConverterAttribute converterAttribute, Type typeToConvert, out ConfigurationConverter converter)
        {
            converter = GetConverterFromAttribute(converterAttribute, typeToConvert);
            return converter != null;
        }

        /// <summary>
        /// A missing attribute yields null so the caller falls through to the other lookups; a
        /// present attribute either yields a converter that passes CanConvert or throws, so a
        /// misconfigured attribute never silently falls back.
        /// </summary>
        private static ConfigurationConverter GetConverterFromAttribute(ConfigurationConverterAttribute converterAttribute, Type typeToConvert)
        {
            if (converterAttribute == null)
            {
                return null;
            }

            ConfigurationConverter converter;
            var converterType = converterAttribute.ConverterType;
            if (converterType == null)
            {
                // User used the default [ConfigurationConverter] attribute.
                converter = converterAttribute.CreateConverter(typeToConvert!);
                if (converter == null)
                {
                    throw new InvalidOperationException($"The specified converter is not compatible with the type '{typeToConvert}'.");
                }
            }
            else
            {
                // User specified [ConfigurationConverter(typeof(TheConverter))]
                if (!typeof(ConfigurationConverter).IsAssignableFrom(converterType))
                {
                    throw new InvalidOperationException("The converter specified do not derive from ConfigurationConverter.");
                }

                var ctor = converterType.GetConstructor(Type.EmptyTypes);
                if (ctor == null || !ctor.IsPublic)
                {
                    throw new InvalidOperationException("The converter specified do not have a public parameter-less constructor.");
                }

                converter = (ConfigurationConverter)Activator.CreateInstance(converterType)!;
            }

            // Both attribute forms end here, so a converter produced either way must accept the
            // actual type being converted.
            if (!converter.CanConvert(typeToConvert!))
            {
                throw new InvalidOperationException($"The specified converter is not compatible with the type '{typeToConvert}'.");
            }

            return converter;
        }
    }

    /// <summary>
    /// Factories cover families of types; CreateConverter receives the options so the converter it
    /// builds can resolve nested converters.
    /// </summary>
    internal abstract class ConverterFactory
    {
        public abstract bool CanConvert(Type typeToConvert);
        public abstract ConfigurationConverter CreateConverter(Type typeToConvert, ConfigurationSerializerOptions options);
    }
}
