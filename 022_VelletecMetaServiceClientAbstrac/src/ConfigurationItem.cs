namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// An immutable <see cref="IConfigurationItem"/>; use <see cref="Builder"/> to build one step by step.
    /// </summary>
    public class ConfigurationItem : IConfigurationItem
    {
        /// <summary>
        /// Initializes a new visible item without a value.
        /// </summary>
        /// <param name="key">Specifies the key.</param>
        /// <param name="type">Specifies the value type.</param>
        public ConfigurationItem(string key, ConfigurationValueType type)
            : this(Visibility.Visible, key, null, type)
        {
        }

        /// <summary>
        /// Initializes a new visible item.
        /// </summary>
        /// <param name="key">Specifies the key.</param>
        /// <param name="value">Specifies the value.</param>
        /// <param name="type">Specifies the value type.</param>
        public ConfigurationItem(string key, string value, ConfigurationValueType type)
            : this(Visibility.Visible, key, value, type)
        {
        }

        /// <summary>
        /// Initializes a new item.
        /// </summary>
        /// <param name="visibility">Specifies the visibility.</param>
        /// <param name="key">Specifies the key.</param>
        /// <param name="value">Specifies the value.</param>
        /// <param name="type">Specifies the value type.</param>
        public ConfigurationItem(Visibility visibility, string key, string value, ConfigurationValueType type)
        {
            Visibility = visibility;
            Key = key ?? string.Empty;
            Value = value;
            Type = type;
        }

        /// <inheritdoc/>
        public string Key { get; }

        /// <inheritdoc/>
        public string Value { get; }

        /// <inheritdoc/>
        public ConfigurationValueType Type { get; }

        /// <inheritdoc/>
        public Visibility Visibility { get; }

        /// <inheritdoc/>
        public int Level => new MetaKey(Key).Level;

        /// <inheritdoc/>
        public string Name => new MetaKey(Key).Name;

        /// <summary>
        /// Returns the key of the item.
        /// </summary>
        /// <returns>The key.</returns>
        public override string ToString() => Key;

        /// <summary>
        /// Builds a <see cref="ConfigurationItem"/> step by step.
        /// </summary>
        public sealed class Builder
        {
            private string _key;
            private string _value;
            private ConfigurationValueType _type;
            private Abstractions.Visibility _visibility = Abstractions.Visibility.Visible;

            /// <summary>
            /// Initializes a new empty builder.
            /// </summary>
            public Builder()
            {
            }

            /// <summary>
            /// Initializes a new builder with the members of an existing item.
            /// </summary>
            /// <param name="item">Specifies the item to start from.</param>
            public Builder(IConfigurationItem item)
            {
                if (item == null)
                {
                    throw new System.ArgumentNullException(nameof(item));
                }

                _key = item.Key;
                _value = item.Value;
                _type = item.Type;
                _visibility = item.Visibility;
            }

            /// <summary>
            /// Sets the key.
            /// </summary>
            public Builder Key(string key)
            {
                _key = key;
                return this;
            }

            /// <summary>
            /// Sets the value.
            /// </summary>
            public Builder Value(string value)
            {
                _value = value;
                return this;
            }

            /// <summary>
            /// Sets the value type.
            /// </summary>
            public Builder Type(ConfigurationValueType type)
            {
                _type = type;
                return this;
            }

            /// <summary>
            /// Gets the key set so far.
            /// </summary>
            public string GetKey() => _key;

            /// <summary>
            /// Gets the value type set so far.
            /// </summary>
            public ConfigurationValueType GetValueType() => _type;

            /// <summary>
            /// Gets the level of the key set so far.
            /// </summary>
            public int GetLevel() => new MetaKey(_key).Level;

            /// <summary>
            /// Builds the item.
            /// </summary>
            /// <returns>The new <see cref="IConfigurationItem"/> instance.</returns>
            public IConfigurationItem Build() => new ConfigurationItem(_visibility, _key, _value, _type);
        }
    }
}
