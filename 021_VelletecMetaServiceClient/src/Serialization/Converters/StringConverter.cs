using Velletec.MetaService.Client.Abstractions;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    /// <summary>
    /// Converts a string value through the item's GetString accessor.
    /// </summary>
    internal class StringConverter : ConfigurationConverter<string>
    {
        protected override Task<string> ReadAsync(IConfigurationItem item)
        {
            return Task.FromResult(item.GetString());
        }
    }
}
