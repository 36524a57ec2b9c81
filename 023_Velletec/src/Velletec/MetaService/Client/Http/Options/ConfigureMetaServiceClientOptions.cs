/*
 * Fills in MetaServiceClientOptions.DomainProvider when no provider has been set, building it from
 * whichever optional services the container supplies. The service collection extension registers
 * this class together with the HTTP context accessor. Every provider it returns includes an
 * HttpContextConfigurationDomainProvider, which reads the domain stored in the request items with
 * the default key, so it matches the middleware only while DomainContextKey keeps its default
 * value.
 */
using System;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Options;
using Velletec.MetaService.Client.Providers;
using Velletec.MetaService.Client.Http.Providers;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Velletec.MetaService.Client.Http.Options
{
    internal class ConfigureMetaServiceClientOptions : IConfigureOptions<MetaServiceClientOptions>
    {
        private readonly IConfiguration _configuration;
        private readonly IConfigurationDomainAccessor _domainAccessor;
        private readonly IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// Only the HTTP context accessor is required; the configuration and domain accessor
        /// default to null, and their presence decides which providers GetDomainProvider combines.
        /// </summary>
        public ConfigureMetaServiceClientOptions(
            IHttpContextAccessor httpContextAccessor,
            IConfiguration configuration = null,
            IConfigurationDomainAccessor domainAccessor = null)
        {
            _httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            _configuration = configuration;
            _domainAccessor = domainAccessor;
        }

        public void Configure(MetaServiceClientOptions options)
        {
            // A provider set earlier, such as by the delegate registered before this class in
            // AddMetaServiceInHttpContext, is left untouched.
            if (options.DomainProvider is null)
            {
                options.DomainProvider = GetDomainProvider();
            }
        }

        /// <summary>
        /// The HTTP context provider always comes last. For example, with only IConfiguration
        /// available, the result wraps a ConfigurationDomainProvider followed by an
        /// HttpContextConfigurationDomainProvider.
        /// </summary>
        private IConfigurationDomainProvider GetDomainProvider()
        {
            if (_configuration is not null && _domainAccessor is not null)
            {
                return new MultipleConfigurationDomainProvider(
                    new AccessorConfigurationDomainProvider(
                        _domainAccessor
                    ),
                    new ConfigurationDomainProvider(
                        _configuration
                    ),
                    new HttpContextConfigurationDomainProvider(
                        _httpContextAccessor
                    )
                );
            }
            else if (_configuration is not null)
            {
                return new MultipleConfigurationDomainProvider(
                    new ConfigurationDomainProvider(
                        _configuration
                    ),
                    new HttpContextConfigurationDomainProvider(
                        _httpContextAccessor
                    )
                );
            }
            else if (_domainAccessor is not null)
            {
                return new MultipleConfigurationDomainProvider(
                    new AccessorConfigurationDomainProvider(
                        _domainAccessor
                    ),
                    new HttpContextConfigurationDomainProvider(
                        _httpContextAccessor
                    )
                );
            }
            else
            {
                // With neither optional service available, the HTTP context provider is returned
                // on its own, without a wrapper.
                return new HttpContextConfigurationDomainProvider(
                    _httpContextAccessor
                );
            }
        }
    }
}
