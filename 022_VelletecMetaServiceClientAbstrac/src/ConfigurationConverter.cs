namespace Velletec.MetaService.Client.Abstractions
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Converts between stored configuration items and objects of one type.
    /// </summary>
    public abstract class ConfigurationConverter
    {
        /// <summary>
        /// Gets the type this converter converts.
        /// </summary>
        public abstract Type TypeToConvert { get; }

        /// <summary>
        /// Determines whether this converter can convert the given type.
        /// </summary>
        /// <param name="typeToConvert">Specifies the type.</param>
        /// <returns>The value indicating whether the type can be converted.</returns>
        public virtual bool CanConvert(Type typeToConvert) => typeToConvert != null && TypeToConvert.IsAssignableFrom(typeToConvert);

        /// <summary>
        /// Reads an object from an item (and, for complex types, its descendants read through <paramref name="reader"/>).
        /// </summary>
        public abstract Task<object> ReadAsObjectAsync(ISimpleConfigurationReader reader, IConfigurationItem item);

        /// <summary>
        /// Writes an object under <paramref name="key"/>.
        /// </summary>
        public abstract void WriteObject(IBufferedSimpleConfigurationItems items, Visibility visibility, string key, object obj, bool overrideExisting, Culture culture = null);

        /// <summary>
        /// Writes one string value under <paramref name="key"/>.
        /// </summary>
        protected void Write(IBufferedSimpleConfigurationItems items, Visibility visibility, string key, string value, bool overrideExisting, Culture culture = null)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            items.AddValue(visibility, key, value, overrideExisting, culture);
        }
    }

    /// <summary>
    /// Converts between stored configuration items and objects of type <typeparamref name="T"/>.
    /// A simple converter overrides <see cref="ReadAsync(IConfigurationItem)"/> and, if <c>ToString()</c> does not fit,
    /// <see cref="Write(T)"/>; a complex one overrides the reader/items forms.
    /// </summary>
    /// <typeparam name="T">The type to convert.</typeparam>
    public abstract class ConfigurationConverter<T> : ConfigurationConverter
    {
        /// <inheritdoc/>
        public override Type TypeToConvert => typeof(T);

        /// <inheritdoc/>
        public override async Task<object> ReadAsObjectAsync(ISimpleConfigurationReader reader, IConfigurationItem item)
        {
            return await ReadAsync(reader, item).ConfigureAwait(false);
        }

        /// <inheritdoc/>
        public override void WriteObject(IBufferedSimpleConfigurationItems items, Visibility visibility, string key, object obj, bool overrideExisting, Culture culture = null)
        {
            Write(items, visibility, key, obj == null ? default : (T)obj, overrideExisting, culture);
        }

        /// <summary>
        /// Reads the value of an item; by default through <see cref="ReadAsync(IConfigurationItem)"/>.
        /// </summary>
        public virtual Task<T> ReadAsync(ISimpleConfigurationReader reader, IConfigurationItem item)
        {
            return ReadAsync(item);
        }

        /// <summary>
        /// Reads the value of a single item.
        /// </summary>
        protected virtual Task<T> ReadAsync(IConfigurationItem item)
        {
            throw new NotSupportedException($"The converter '{GetType()}' cannot read a single item.");
        }

        /// <summary>
        /// Writes an object under <paramref name="key"/>; by default as one value made by <see cref="Write(T)"/>.
        /// </summary>
        protected virtual void Write(IBufferedSimpleConfigurationItems items, Visibility visibility, string key, T obj, bool overrideExisting, Culture culture = null)
        {
            Write(items, visibility, key, Write(obj), overrideExisting, culture);
        }

        /// <summary>
        /// Converts an object to its stored string; by default <c>ToString()</c> (invariant for formattable values).
        /// </summary>
        protected virtual string Write(T obj)
        {
            return obj is IFormattable formattable
                ? formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture)
                : obj?.ToString();
        }
    }
}
