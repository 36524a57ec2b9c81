namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// One stored setting: its key, value, value type and visibility.
    /// </summary>
    public interface IConfigurationItem
    {
        /// <summary>
        /// Gets the key of the item, e.g. <c>Common.Culture.DefaultCulture</c>.
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Gets the value of the item as stored.
        /// </summary>
        string Value { get; }

        /// <summary>
        /// Gets the value type of the item.
        /// </summary>
        ConfigurationValueType Type { get; }

        /// <summary>
        /// Gets the visibility of the item.
        /// </summary>
        Visibility Visibility { get; }

        /// <summary>
        /// Gets the level of the key, i.e. the number of its key parts.
        /// </summary>
        int Level { get; }

        /// <summary>
        /// Gets the name of the item, i.e. the last part of its key.
        /// </summary>
        string Name { get; }
    }
}
