namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Buffers changes of whole objects, written as one value per property, until they are flushed.
    /// </summary>
    public interface IBufferedConfigurationItems
    {
        /// <summary>
        /// Adds the values of an object under <paramref name="rootKey"/>.
        /// </summary>
        void AddValues<T>(Visibility visibility, string rootKey, T obj, bool overrideExisting, Culture culture = null);

        /// <summary>
        /// Removes the values an object would be written to under <paramref name="rootKey"/>.
        /// </summary>
        void RemoveValues<T>(string rootKey, T obj, Culture culture = null);
    }
}
