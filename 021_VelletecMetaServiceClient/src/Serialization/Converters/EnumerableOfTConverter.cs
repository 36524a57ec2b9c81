using System.Collections.Generic;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    /// <summary>
    /// Used for types that implement IEnumerable&lt;T&gt; but not IList&lt;T&gt;. The list that was
    /// read is returned as the IEnumerable.
    /// </summary>
    internal class EnumerableOfTConverter<TElement> : AbstractEnumerableConverter<IEnumerable<TElement>, TElement>
    {
        public EnumerableOfTConverter(ConfigurationSerializerOptions options) : base(options)
        {
        }

        protected override IEnumerable<TElement> Convert(List<TElement> list)
        {
            // Effectively choosing to cast a List<T> to an IEnumerable<T> instead of a new object type
            return list;
        }
    }
}
