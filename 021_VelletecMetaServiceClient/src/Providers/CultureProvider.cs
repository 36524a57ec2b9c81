/*
 * Returns one culture given at construction for every domain, ignoring the domain argument; the
 * constructor and From both reject a null culture.
 */
using System;
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Providers;

internal class CultureProvider : ICultureProvider
{
    private readonly CultureInfo _culture;

    public CultureProvider(CultureInfo culture)
    {
        _culture = culture ?? throw new ArgumentNullException(nameof(culture));
    }

    public CultureInfo Get(IConfigurationDomain domain) => _culture;

    public static ICultureProvider From(CultureInfo culture) => new CultureProvider(culture);
}
