/*
 * Creates a new, empty ConfigurationWriter for the given domain and source on each call; its
 * constructor rejects null arguments.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client
{
    internal class ConfigurationWriterFactory : IConfigurationWriterFactory
    {
        public IConfigurationWriter Create(IConfigurationDomain domain, IConfigurationSource source)
        {
            return new ConfigurationWriter(domain, source);
        }
    }
}
