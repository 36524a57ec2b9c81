/*
 * Converts a configuration item's value into a Uri through the reader; a null item or empty value
 * gives null without calling the reader.
 */
using System;
using System.Threading.Tasks;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Serialization.Converters;

internal class UriConverter : ConfigurationConverter<Uri>
{
    public override async Task<Uri?> ReadAsync(ISimpleConfigurationReader reader, IConfigurationItem? item)
    {
        if (string.IsNullOrEmpty(item?.Value))
        {
            return null;
        }

        return await reader.GetUriAsync(item.Value).ConfigureAwait(false);
    }
}
