/*
 * Handles Nullable<T> types by first resolving the converter for T through the options and then
 * wrapping it in a NullableConverter<T>; for int? the wrapped converter is the shared
 * IntConverter.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Serialization.Converters;
using System;

namespace Velletec.MetaService.Client.Serialization
{
    internal class NullableConverterFactory : ConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return Nullable.GetUnderlyingType(typeToConvert) != null;
        }

        public override ConfigurationConverter CreateConverter(Type typeToConvert, ConfigurationSerializerOptions options)
        {
            // For a nullable type, the single generic argument is the underlying value type.
            var type = typeToConvert.GetGenericArguments()[0];
            var underlyingConverter = options.GetConverter(type);

            var generic = typeof(NullableConverter<>);

            generic = generic.MakeGenericType(new Type[] { type });

            return (ConfigurationConverter)Activator.CreateInstance(generic, new object[] { underlyingConverter });
        }
    }
}
