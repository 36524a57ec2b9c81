namespace Velletec.MetaService.Client.Abstractions
{
    using System;

    /// <summary>
    /// Marks a property that is neither read from nor written to the configuration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ConfigurationIgnoreAttribute : Attribute
    {
    }
}
