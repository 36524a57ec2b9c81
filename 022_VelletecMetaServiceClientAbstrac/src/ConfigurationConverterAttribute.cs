namespace Velletec.MetaService.Client.Abstractions
{
    using System;

    /// <summary>
    /// Names the <see cref="ConfigurationConverter"/> to use for a property or type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Property, AllowMultiple = false)]
    public class ConfigurationConverterAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance that creates its converter through <see cref="CreateConverter"/>.
        /// </summary>
        protected ConfigurationConverterAttribute()
        {
        }

        /// <summary>
        /// Initializes a new instance naming the converter type.
        /// </summary>
        /// <param name="converterType">Specifies a type derived from <see cref="ConfigurationConverter"/> with a public parameterless constructor.</param>
        public ConfigurationConverterAttribute(Type converterType)
        {
            ConverterType = converterType;
        }

        /// <summary>
        /// Gets the converter type, or <c>null</c> when <see cref="CreateConverter"/> makes the converter.
        /// </summary>
        public Type ConverterType { get; }

        /// <summary>
        /// Creates the converter when no <see cref="ConverterType"/> is given.
        /// </summary>
        /// <param name="typeToConvert">Specifies the type to convert.</param>
        /// <returns>The converter, or <c>null</c>.</returns>
        public virtual ConfigurationConverter CreateConverter(Type typeToConvert) => null;
    }
}
