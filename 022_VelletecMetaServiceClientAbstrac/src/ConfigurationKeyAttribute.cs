namespace Velletec.MetaService.Client.Abstractions
{
    using System;

    /// <summary>
    /// Sets the key (part) a property or type is stored under instead of its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property, AllowMultiple = false)]
    public class ConfigurationKeyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationKeyAttribute"/> class.
        /// </summary>
        /// <param name="key">Specifies the key.</param>
        public ConfigurationKeyAttribute(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public string Key { get; }
    }
}
