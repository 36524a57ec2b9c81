/*
 * Builds a configuration reader for one domain from a read-only source and a culture provider,
 * with a system-fallback flag.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client
{
    internal interface IConfigurationReaderFactory
    {
        IConfigurationReader Create(IConfigurationDomain domain,
            IReadOnlyConfigurationSource source, ICultureProvider cultureProvider,
            bool systemFallback);
    }
}
