/*
 * Reads CultureInfo.CurrentCulture on each call, so the result follows the calling thread and
 * ignores the domain.
 */
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Providers;

internal class CurrentThreadCultureProvider : ICultureProvider
{
    public CultureInfo Get(IConfigurationDomain domain) => CultureInfo.CurrentCulture;
}
