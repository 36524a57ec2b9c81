/*
 * Chooses a collection converter for any IEnumerable type by its shape: arrays first, then types
 * with an IList<> form, then those with an IEnumerable<> form. Each converter is built with the
 * options, so element converters are resolved later during reads and writes.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Extensions;
using Velletec.MetaService.Client.Serialization.Converters;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Velletec.MetaService.Client.Serialization
{
    internal class EnumerableConverterFactory : ConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return typeof(IEnumerable).IsAssignableFrom(typeToConvert);
        }

        public override ConfigurationConverter CreateConverter(Type typeToConvert, ConfigurationSerializerOptions options)
        {
            Type? generic = null;
            Type? itemType = null;

            // Example: int[] yields ArrayConverter<int>, with int taken as the element type.
            if (typeToConvert.IsArray)
            {
                generic = typeof(ArrayConverter<>);
                itemType = typeToConvert.GetElementType();
            }
            else if (typeToConvert.GetCompatibleGenericInterface(typeof(IList<>)) is { } listInterface)
            {
                generic = typeof(ListOfTConverter<>);
                itemType = listInterface.GetGenericArguments()[0];
            }
            else if (typeToConvert.GetCompatibleGenericInterface(typeof(IEnumerable<>)) is { } enumerableInterface)
            {
                generic = typeof(EnumerableOfTConverter<>);
                itemType = enumerableInterface.GetGenericArguments()[0];
            }

            // A collection with neither generic form matches no branch and is rejected here, which
            // makes GetConverter fail for it.
            if (generic == null)
            {
                throw new ArgumentException($"Unsupported enumerable type '{typeToConvert.FullName}'.", nameof(typeToConvert));
            }

            generic = generic.MakeGenericType(new Type[] { itemType });

            return (ConfigurationConverter)Activator.CreateInstance(generic, new object[] { options });
        }
    }
}
