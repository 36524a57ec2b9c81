/*
 * Reads and writes arrays through the shared collection logic, copying the converted element list
 * into a new TElement array.
 */
using System.Collections.Generic;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    internal class ArrayConverter<TElement> : AbstractEnumerableConverter<TElement[], TElement>
    {
        public ArrayConverter(ConfigurationSerializerOptions options) : base(options)
        {
        }

        protected override TElement[] Convert(List<TElement> list)
        {
            return list.ToArray();
        }
    }
}
