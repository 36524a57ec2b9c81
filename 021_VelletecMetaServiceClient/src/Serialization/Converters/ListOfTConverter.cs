using System.Collections.Generic;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    /// <summary>
    /// Returns the List itself, so a property typed as a concrete IList implementation other than
    /// List cannot accept it.
    /// </summary>
    internal class ListOfTConverter<TElement> : AbstractEnumerableConverter<IList<TElement>, TElement>
    {
        public ListOfTConverter(ConfigurationSerializerOptions options) : base(options)
        {
        }

        protected override IList<TElement> Convert(List<TElement> list)
        {
            // Effectively choosing to cast a List<T> to an IList<T> instead of a new object type
            return list;
        }
    }
}
