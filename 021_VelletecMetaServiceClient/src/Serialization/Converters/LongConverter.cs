/*
 * Reads long settings from the configuration item's GetLong result, returned as an already
 * completed task.
 */
using Velletec.MetaService.Client.Abstractions;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    internal class LongConverter : ConfigurationConverter<long>
    {
        protected override Task<long> ReadAsync(IConfigurationItem item)
        {
            return Task.FromResult(item.GetLong());
        }
    }
}
