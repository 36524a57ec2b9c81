/*
 * Reads double settings from the configuration item's GetDouble result, returned as an already
 * completed task.
 */
using Velletec.MetaService.Client.Abstractions;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    public class DoubleConverter : ConfigurationConverter<double>
    {
        protected override Task<double> ReadAsync(IConfigurationItem item)
        {
            return Task.FromResult(item.GetDouble());
        }
    }
}
