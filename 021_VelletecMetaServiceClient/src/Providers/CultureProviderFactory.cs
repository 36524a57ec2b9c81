/*
 * Fixes the culture source at construction: unit testing uses the current thread's culture,
 * otherwise each domain's default culture.
 */
using Velletec.MetaService.Client.Options;

namespace Velletec.MetaService.Client.Providers;

internal class CultureProviderFactory : CultureProviderDecorator
{
    public CultureProviderFactory(IUnitTestingOptions unitTestingOptions)
        : base(Create(unitTestingOptions))
    { }

    /// <summary>
    /// Null options count as disabled, so each domain's default culture is used.
    /// </summary>
    private static ICultureProvider Create(IUnitTestingOptions unitTestingOptions)
    {
        // ReSharper disable once InvertIf
        if (unitTestingOptions is { Enabled: true })
        {
            return new CurrentThreadCultureProvider();
        }

        return new DefaultCultureProvider();
    }
}
