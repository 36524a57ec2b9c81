/*
 * Pairs a domain with the reduced values that belong to it.
 */
namespace Velletec.MetaService.Client.Sources.Models;

internal class DomainConfigurationValues
{
    public string? Domain { get; set; }

    public IEnumerable<ConfigurationValueTiny>? ConfigurationValues { get; set; }
}
