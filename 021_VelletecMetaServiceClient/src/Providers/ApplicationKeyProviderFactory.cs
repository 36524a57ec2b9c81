/*
 * Chooses the application key source once, at construction, from the unit-testing options, and
 * forwards every Get to it.
 */
using Microsoft.Extensions.Configuration;
using Velletec.MetaService.Client.Options;

namespace Velletec.MetaService.Client.Providers;

internal class ApplicationKeyProviderFactory : ApplicationKeyProviderDecorator
{
    public ApplicationKeyProviderFactory(IConfiguration configuration, IUnitTestingOptions unitTestingOptions)
        : base(Create(configuration, unitTestingOptions))
    { }

    /// <summary>
    /// Null options count as disabled, so the key comes from configuration; in unit tests the entry
    /// assembly's name is used instead and no configuration is read.
    /// </summary>
    private static IApplicationKeyProvider Create(IConfiguration configuration, IUnitTestingOptions unitTestingOptions)
    {
        // ReSharper disable once InvertIf
        if (unitTestingOptions is { Enabled: true })
        {
            return new AssemblyApplicationKeyProvider();
        }

        return new ApplicationKeyProvider(configuration);
    }
}
