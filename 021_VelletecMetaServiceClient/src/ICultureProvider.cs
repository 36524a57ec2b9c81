/*
 * Chooses the culture to use for a given configuration domain.
 */
using Velletec.MetaService.Client.Abstractions;
using System.Globalization;

namespace Velletec.MetaService.Client
{
    public interface ICultureProvider
    {
        CultureInfo Get(IConfigurationDomain domain);
    }
}
