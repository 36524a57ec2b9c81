/*
 * Uses the domain's own default culture, so different domains can give different cultures.
 */
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Providers;

internal class DefaultCultureProvider : ICultureProvider
{
    public CultureInfo Get(IConfigurationDomain domain) => domain.DefaultCulture;
}
