/*
 * Request model carrying a domain, an application key, an identity, and a key with its value.
 */
namespace Velletec.MetaService.Client.Sources.Models;

internal class UserConfigurationRequest
{
    public string? Domain { get; set; }

    public string? ApplicationKey { get; set; }

    public string? Identity { get; set; }

    public string? Key { get; set; }

    public string? KeyValue { get; set; }
}
