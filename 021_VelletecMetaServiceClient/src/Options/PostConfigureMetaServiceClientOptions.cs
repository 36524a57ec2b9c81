/*
 * Completes options after all configuration has run: each null member gets a default, built from
 * the optional IConfiguration and domain accessor passed in. Members already set are left
 * untouched.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Events;
using Velletec.MetaService.Client.Providers;

namespace Velletec.MetaService.Client.Options;

internal class PostConfigureMetaServiceClientOptions : IPostConfigureOptions<MetaServiceClientOptions>
{
    private readonly IConfiguration? _configuration;
    private readonly IConfigurationDomainAccessor? _domainAccessor;

    public PostConfigureMetaServiceClientOptions()
        : this(null, null)
    { }

    public PostConfigureMetaServiceClientOptions(IConfigurationDomainAccessor? domainAccessor)
        : this(null, domainAccessor)
    { }

    public PostConfigureMetaServiceClientOptions(
        IConfiguration? configuration,
        IConfigurationDomainAccessor? domainAccessor = null)
    {
        _configuration = configuration;
        _domainAccessor = domainAccessor;
    }

    public void PostConfigure(string name, MetaServiceClientOptions options)
    {
        // Must run first: the application key and culture factories below read UnitTesting when
        // they are built, and null options would send both down the non-test path.
        options.UnitTesting ??= new UnitTestingOptions();

        // Without an IConfiguration and with unit testing off, the factory reaches
        // ApplicationKeyProvider's null check, so PostConfigure throws ArgumentNullException here.
        options.ApplicationKeyProvider ??= new ApplicationKeyProviderFactory(_configuration, options.UnitTesting);
        options.DomainProvider ??= GetDomainProvider();
        options.Cache ??= new CacheOptions();
        options.CultureProvider ??= new CultureProviderFactory(options.UnitTesting);

        // Events is filled before its Cache and Reset members are read, or the next lines would
        // throw NullReferenceException.
        options.Events ??= new MetaServiceClientEvents();
        options.Events.Cache ??= new CacheEvents();
        options.Events.Reset ??= new ResetEvents();

        options.MemorySource ??= new MemorySourceOptions();

        // With no IConfiguration the local provider simply holds no Uri, while the main Uri
        // provider defers its failure until its first Get.
        options.MetaServiceLocalUriProvider ??= new MetaServiceLocalUriProvider(_configuration);
        options.MetaServiceUriProvider ??= new MetaServiceUriProvider(_configuration);
    }

    /// <summary>
    /// Picks a domain source from what was injected: both give a combined provider with the
    /// accessor listed first and the DomainId configuration entry second, one alone is used by
    /// itself, and neither gives the shared null provider.
    /// </summary>
    private IConfigurationDomainProvider GetDomainProvider()
    {
        if (_configuration != null && _domainAccessor != null)
        {
            return new MultipleConfigurationDomainProvider(
                new AccessorConfigurationDomainProvider(_domainAccessor),
                new ConfigurationDomainProvider(_configuration, "DomainId"));
        }

        if (_configuration != null)
        {
            return new ConfigurationDomainProvider(_configuration, "DomainId");
        }

        if (_domainAccessor != null)
        {
            return new AccessorConfigurationDomainProvider(_domainAccessor);
        }

        return NullConfigurationDomainProvider.Instance;
    }
}
