namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Buffers changes to single values until they are flushed.
    /// </summary>
    public interface IBufferedSimpleConfigurationItems
    {
        /// <summary>
        /// Adds (or, with <paramref name="overrideExisting"/>, replaces) the value of a key.
        /// </summary>
        void AddValue(Visibility visibility, string key, string value, bool overrideExisting, Culture culture = null);

        /// <summary>
        /// Removes the value of a key.
        /// </summary>
        void RemoveValue(string key, Culture culture = null);

        /// <summary>
        /// Removes the values of a key and all its descendants.
        /// </summary>
        void RemoveValues(string rootKey);
    }
}
