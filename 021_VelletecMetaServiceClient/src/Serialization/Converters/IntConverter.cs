/*
 * Reads int settings from the configuration item's GetInt result, returned as a completed task.
 */
using Velletec.MetaService.Client.Abstractions;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    internal class IntConverter : ConfigurationConverter<int>
    {
        protected override Task<int> ReadAsync(IConfigurationItem item)
        {
            return Task.FromResult(item.GetInt());
        }
    }
}
