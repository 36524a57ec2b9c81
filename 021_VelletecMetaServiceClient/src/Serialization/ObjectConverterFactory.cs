using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Extensions;
using Velletec.MetaService.Client.Serialization.Converters;
using System;

namespace Velletec.MetaService.Client.Serialization
{
    /// <summary>
    /// Catch-all fallback that accepts every type. It must stay last in the factory list.
    /// </summary>
    internal class ObjectConverterFactory : ConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
        {
            // By returning true here, esentially look at object converter as a last fallback to try and convert the type
            // The converter will attempt to look for a parameterless constructor and then populate the properties
            return true;
        }

        public override ConfigurationConverter CreateConverter(Type typeToConvert, ConfigurationSerializerOptions options)
        {
            var generic = typeof(ObjectConverter<>);

            generic = generic.MakeGenericType(new Type[] { typeToConvert });

            // Built even when the type has no parameterless constructor, so that problem only
            // shows up when reading.
            return (ConfigurationConverter)Activator.CreateInstance(generic, new object[] { options });
        }
    }
}
