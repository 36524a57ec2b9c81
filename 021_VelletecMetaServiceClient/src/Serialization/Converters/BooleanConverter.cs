/*
 * Reads bool settings from the configuration item's GetBool result, returned as an already
 * completed task.
 */
using Velletec.MetaService.Client.Abstractions;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    internal class BooleanConverter : ConfigurationConverter<bool>
    {
        protected override Task<bool> ReadAsync(IConfigurationItem item)
        {
            return Task.FromResult(item.GetBool());
        }
    }
}
