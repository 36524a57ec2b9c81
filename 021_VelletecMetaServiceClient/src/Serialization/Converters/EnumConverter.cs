/*
 * Parses enum settings from the item's string value by member name ignoring case; a value
 * Enum.Parse cannot match makes it throw.
 */
using Velletec.MetaService.Client.Abstractions;
using System;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    internal class EnumConverter<T> : ConfigurationConverter<T> where T : struct, Enum
    {
        protected override Task<T> ReadAsync(IConfigurationItem item)
        {
            return Task.FromResult(Enum.Parse<T>(item.GetString(), true));
        }
    }
}
