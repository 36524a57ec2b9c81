/*
 * Builds a reader for one domain and source by wrapping a new SimpleConfigurationReader in a
 * ConfigurationReader, which adds the typed reads.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client;

internal class ConfigurationReaderFactory : IConfigurationReaderFactory
{
    public IConfigurationReader Create(IConfigurationDomain domain, IReadOnlyConfigurationSource source,
        ICultureProvider cultureProvider, bool systemFallback)
    {
        return new ConfigurationReader(new SimpleConfigurationReader(domain, source, cultureProvider, systemFallback));
    }
}
