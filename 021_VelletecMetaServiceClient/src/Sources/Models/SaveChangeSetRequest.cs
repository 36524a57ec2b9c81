/*
 * Request body pairing a domain id with the modified items to save, each wrapped as a
 * StateListItem carrying its action.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Sources.Models;

internal class SaveChangeSetRequest
{
    public SaveChangeSetRequest()
    {
    }

    public SaveChangeSetRequest(string domainId, IEnumerable<IModifiedConfigurationItem> items)
    {
        Domain = domainId;
        // Stores a lazy query, so the items are converted whenever ConfigurationValues is
        // enumerated, not here.
        ConfigurationValues = items.ToModelStateListItems();
    }

    public string? Domain { get; set; }

    public IEnumerable<StateListItem<ConfigurationValue>>? ConfigurationValues { get; set; }
}
