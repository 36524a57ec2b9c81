/*
 * Holds a configuration domain's descriptive fields and converts them to the abstraction type,
 * which receives only DomainId, with null as its second argument.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Sources.Models;

internal class ConfigurationDomainInfo
{
    public string? DomainId { get; set; }

    public string? DomainName { get; set; }

    public string? DomainDescription { get; set; }

    public string? CssDomain { get; set; }

    public IConfigurationDomain ToConfigurationDomain()
    {
        return new ConfigurationDomain(DomainId, null);
    }
}
