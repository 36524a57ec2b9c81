namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Buffers changes to key definitions until they are flushed.
    /// </summary>
    public interface IBufferedConfigurationKeys
    {
        /// <summary>
        /// Adds a key definition.
        /// </summary>
        void AddKey(string key, ConfigurationValueType type, BindingType binding, bool hasCulture, ValueRealm valueRealm);

        /// <summary>
        /// Removes a key definition.
        /// </summary>
        void RemoveKey(string key);
    }
}
