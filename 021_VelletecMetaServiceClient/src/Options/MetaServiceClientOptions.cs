/*
 * Gathers every setting of the client. Nested option objects start filled, while the provider
 * properties start null; PostConfigureMetaServiceClientOptions fills each null provider with a
 * default, so a provider set here, directly or through the fluent extension methods, takes the
 * place of that default.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Events;
using Velletec.MetaService.Client.Providers;

namespace Velletec.MetaService.Client.Options;

public class MetaServiceClientOptions
{
    public IApplicationKeyProvider? ApplicationKeyProvider { get; set; }

    public CacheOptions Cache { get; set; } = new CacheOptions();

    public ICultureProvider? CultureProvider { get; set; }

    public IConfigurationDomainProvider? DomainProvider { get; set; }

    public MetaServiceClientEvents Events { get; set; } = new MetaServiceClientEvents();

    public MemorySourceOptions MemorySource { get; set; } = new MemorySourceOptions();

    public IMetaServiceLocalUriProvider? MetaServiceLocalUriProvider { get; set; }

    public IMetaServiceUriProvider? MetaServiceUriProvider { get; set; }

    public UnitTestingOptions UnitTesting { get; set; } = new UnitTestingOptions();
}
