using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Velletec.MetaService.Client;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Authentication.Jwt;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Contains <see cref="IServiceCollection"/> extension methods to register named JWT creators.
/// </summary>
public static class JwtCreatorServiceCollectionExtensions
{
    /// <summary>
    /// Registers a named JWT creator, made through <see cref="IJwtCreatorFactory"/>.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="name">The name of the creator.</param>
    /// <param name="configure">Configures the creator options.</param>
    /// <returns>The JWT creator builder.</returns>
    public static IJwtCreatorBuilder AddJwtCreator(this IServiceCollection services, string name, Action<JwtCreatorOptions>? configure = null)
    {
        var builder = AddJwtCreatorCore(services, name);

        if (configure != null)
        {
            builder.ConfigureJwtCreator(configure);
        }

        return builder;
    }

    /// <summary>
    /// Registers a named JWT creator whose options are configured with the service provider.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="name">The name of the creator.</param>
    /// <param name="configure">Configures the creator options.</param>
    /// <returns>The JWT creator builder.</returns>
    public static IJwtCreatorBuilder AddJwtCreator(this IServiceCollection services, string name, Action<JwtCreatorOptions, IServiceProvider> configure)
    {
        return AddJwtCreatorCore(services, name).ConfigureJwtCreator(configure);
    }

    /// <summary>
    /// Registers a named JWT creator for calls to back-end services: the issuer is the application key,
    /// the token is signed with the key the meta service holds under
    /// <see cref="MetaServiceSigningCredentialsProvider.BackendSigningKeyMetaKey"/>, and the current
    /// user's claims go in under their short names (<see cref="VelletecClaimTypeMapping"/>).
    /// <paramref name="configure"/> runs after these defaults.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="name">The name of the creator.</param>
    /// <param name="configure">Configures the creator options.</param>
    /// <returns>The JWT creator builder.</returns>
    public static IJwtCreatorBuilder AddBackendJwtCreator(this IServiceCollection services, string name, Action<JwtCreatorOptions>? configure = null)
    {
        var builder = AddJwtCreatorCore(services, name)
            .ConfigureJwtCreator((options, serviceProvider) =>
            {
                options.Issuer = serviceProvider.GetService<IApplicationKeyProvider>()?.Get();
                options.AddCurrentUserClaims = true;
                options.AddOutboundClaimTypeMap(VelletecClaimTypeMapping.OutboundClaimTypeMap);
            })
            .ConfigureSigningCredentialsProvider(serviceProvider =>
                new MetaServiceSigningCredentialsProvider(serviceProvider.GetRequiredService<IConfigurationManager>()));

        if (configure != null)
        {
            builder.ConfigureJwtCreator(configure);
        }

        return builder;
    }

    /// <summary>
    /// Registers a named back-end JWT creator configured from an options object; what is set on
    /// <paramref name="options"/> overrides the back-end defaults.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="name">The name of the creator.</param>
    /// <param name="options">The options to copy.</param>
    /// <returns>The JWT creator builder.</returns>
    public static IJwtCreatorBuilder AddBackendJwtCreator(this IServiceCollection services, string name, JwtCreatorOptions options)
    {
        if (options is null) throw new ArgumentNullException(nameof(options));

        return services.AddBackendJwtCreator(name, options.CopyTo);
    }

    private static IJwtCreatorBuilder AddJwtCreatorCore(IServiceCollection services, string name)
    {
        if (services is null) throw new ArgumentNullException(nameof(services));
        if (name is null) throw new ArgumentNullException(nameof(name));

        services.AddOptions();
        services.TryAddSingleton<IJwtCreatorFactory, JwtCreatorFactory>();

        return new JwtCreatorBuilder(name, services);
    }
}
