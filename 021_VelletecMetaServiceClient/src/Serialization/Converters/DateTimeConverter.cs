/*
 * Reads DateTime settings through the item's GetDateTime and writes them in the round-trip "O"
 * format, which keeps fractional seconds and the kind or offset.
 */
using Velletec.MetaService.Client.Abstractions;
using System;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Serialization.Converters
{
    internal class DateTimeConverter : ConfigurationConverter<DateTime>
    {
        protected override Task<DateTime> ReadAsync(IConfigurationItem item)
        {
            return Task.FromResult(item.GetDateTime());
        }

        protected override string Write(DateTime obj)
        {
            return obj.ToString("O");
        }
    }
}
