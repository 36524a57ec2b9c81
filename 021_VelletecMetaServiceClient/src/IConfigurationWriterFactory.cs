/*
 * Creates a configuration writer for one domain over a writable source.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client
{
    internal interface IConfigurationWriterFactory
    {
        IConfigurationWriter Create(IConfigurationDomain domain, IConfigurationSource source);
    }
}
