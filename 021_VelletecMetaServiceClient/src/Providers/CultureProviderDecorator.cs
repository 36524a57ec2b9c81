/*
 * Base for culture providers wrapping another provider: Get passes the domain through to the
 * wrapped provider unless a subclass overrides it, and a null inner provider throws.
 */
using System;
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Providers;

internal class CultureProviderDecorator : ICultureProvider
{
    private readonly ICultureProvider _cultureProvider;

    protected CultureProviderDecorator(ICultureProvider cultureProvider)
    {
        _cultureProvider = cultureProvider ?? throw new ArgumentNullException(nameof(cultureProvider));
    }

    public virtual CultureInfo Get(IConfigurationDomain domain) => _cultureProvider.Get(domain);
}
