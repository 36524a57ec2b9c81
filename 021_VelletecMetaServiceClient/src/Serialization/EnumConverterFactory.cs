/*
 * Accepts any enum type and builds an EnumConverter closed over it by reflection, since the type
 * is only known at run time; IsEnum ensures the struct, Enum constraint holds.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Serialization.Converters;
using System;

namespace Velletec.MetaService.Client.Serialization
{
    internal class EnumConverterFactory : ConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return typeToConvert.IsEnum;
        }

        public override ConfigurationConverter CreateConverter(Type typeToConvert, ConfigurationSerializerOptions options)
        {
            var type = typeof(EnumConverter<>);

            type = type.MakeGenericType(new Type[] { typeToConvert });

            return (ConfigurationConverter)Activator.CreateInstance(type);
        }
    }
}
