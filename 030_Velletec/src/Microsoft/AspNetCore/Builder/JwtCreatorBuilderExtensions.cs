using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Velletec.Security.Authentication.Jwt;

namespace Microsoft.AspNetCore.Builder;

/// <summary>
/// Contains <see cref="IJwtCreatorBuilder"/> extension methods to configure JWT creation.
/// </summary>
public static class JwtCreatorBuilderExtensions
{
    /// <summary>
    /// Adds an outbound claim mapping.
    /// </summary>
    /// <param name="builder">The outbound client builder.</param>
    /// <param name="inboundClaimType">The inbound claim type.</param>
    /// <param name="outboundClaimType">The outbound claim type.</param>
    /// <returns>The outbound client builder.</returns>
    public static IJwtCreatorBuilder AddOutboundClaimType(this IJwtCreatorBuilder builder, string inboundClaimType, string outboundClaimType)
    {
        // Every option change is registered under builder.Name, so it only reaches the named
        // JwtCreatorOptions instance that a creator of the same name reads.
        if (builder is null) throw new ArgumentNullException(nameof(builder));

        // The mapping is applied when the named options are first built, not now; later
        // registrations for the same name run after this one, in registration order.
        builder.Services.Configure<JwtCreatorOptions>(builder.Name, options => options.AddOutboundClaimType(inboundClaimType, outboundClaimType));

        return builder;
    }

    /// <summary>
    /// Adds an outbound claim mapping dictionary.
    /// </summary>
    /// <param name="builder">The outbound client builder.</param>
    /// <param name="map">The outbound claim mapping dictionary.</param>
    /// <returns>The outbound client builder.</returns>
    public static IJwtCreatorBuilder AddOutboundClaimTypeMap(this IJwtCreatorBuilder builder, IDictionary<string, string> map)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));

        // The map is captured by reference, so changes made to it after this call but before the
        // options are built are still seen.
        builder.Services.Configure<JwtCreatorOptions>(builder.Name, options => options.AddOutboundClaimTypeMap(map));

        return builder;
    }

    /// <summary>
    /// Configures the JWT creator options.
    /// </summary>
    /// <param name="builder">The outbound client builder.</param>
    /// <param name="configure">The function to configure the JWT creator options.</param>
    /// <returns>The outbound client builder.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="builder"/> or <paramref name="configure"/> is <see langword="null"/>.</exception>
    public static IJwtCreatorBuilder ConfigureJwtCreator(this IJwtCreatorBuilder builder, Action<JwtCreatorOptions> configure)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));
        if (configure is null) throw new ArgumentNullException(nameof(configure));

        // Each call adds another configure action, and all of them run in registration order for
        // this name.
        builder.Services.Configure(builder.Name, configure);

        return builder;
    }

    /// <summary>
    /// Configures the JWT creator options.
    /// </summary>
    /// <param name="builder">The outbound client builder.</param>
    /// <param name="configure">The function to configure the JWT creator options.</param>
    /// <returns>The outbound client builder.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="builder"/> or <paramref name="configure"/> is <see langword="null"/>.</exception>
    public static IJwtCreatorBuilder ConfigureJwtCreator(this IJwtCreatorBuilder builder, Action<JwtCreatorOptions, IServiceProvider> configure)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));
        if (configure is null) throw new ArgumentNullException(nameof(configure));

        // AddOptions(...).Configure with a service provider parameter resolves the provider when
        // the options are built, so configure can read other registered services.
        builder.Services
            .AddOptions<JwtCreatorOptions>(builder.Name)
            .Configure(configure);

        return builder;
    }

    /// <summary>
    /// Configures the outbound claim type map action.
    /// </summary>
    /// <param name="builder">The outbound client builder.</param>
    /// <param name="configure">The function to configure the outbound claim map action.</param>
    /// <returns>The outbound client builder.</returns>
    public static IJwtCreatorBuilder ConfigureOutboundClaimTypeMap(this IJwtCreatorBuilder builder, Action<IDictionary<string, string>> configure)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));

        // Unlike the overload taking a service provider, configure is not checked here, so a null
        // action is passed on to the options as is.
        builder.Services.Configure<JwtCreatorOptions>(builder.Name, options => options.AddOutboundClaimTypeMapAction(configure));

        return builder;
    }

    /// <summary>
    /// Configures the outbound claim type map action with <see cref="IServiceProvider"/> parameter.
    /// </summary>
    /// <param name="builder">The outbound client builder.</param>
    /// <param name="configure">The function to configure the outbound claim map action.</param>
    /// <returns>The outbound client builder.</returns>
    public static IJwtCreatorBuilder ConfigureOutboundClaimTypeMap(this IJwtCreatorBuilder builder, Action<IDictionary<string, string>, IServiceProvider> configure)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));
        if (configure is null) throw new ArgumentNullException(nameof(configure));

        // The service provider is captured when the options are configured and passed to configure
        // each time the map action runs. Registering through IConfigureOptions keeps this action
        // in the same ordered list as the Configure calls.
        builder.Services.AddSingleton<IConfigureOptions<JwtCreatorOptions>>(serviceProvider => new ConfigureNamedOptions<JwtCreatorOptions>(builder.Name, options => options.AddOutboundClaimTypeMapAction(map => configure(map, serviceProvider))));

        return builder;
    }

    /// <summary>
    /// Configures the signing credentials.
    /// </summary>
    /// <param name="builder">The outbound client builder.</param>
    /// <param name="signingCredentials">The signing credentials.</param>
    /// <returns>The outbound client builder.</returns>
    public static IJwtCreatorBuilder ConfigureSigningCredentials(this IJwtCreatorBuilder builder, SigningCredentials signingCredentials)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));

        // Credentials and a credentials provider are set through separate calls on the options, so
        // how the two interact when both are set depends on JwtCreatorOptions.
        builder.Services.Configure<JwtCreatorOptions>(builder.Name, options => options.SetSigningCredentials(signingCredentials));

        return builder;
    }

    /// <summary>
    /// Configures the signing credentials provider.
    /// </summary>
    /// <param name="builder">The outbound client builder.</param>
    /// <param name="provider">The signing credentials provider.</param>
    /// <returns>The outbound client builder.</returns>
    public static IJwtCreatorBuilder ConfigureSigningCredentialsProvider(this IJwtCreatorBuilder builder, ISigningCredentialsProvider provider)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));

        builder.Services.Configure<JwtCreatorOptions>(builder.Name, options => options.SetSigningCredentialsProvider(provider));

        return builder;
    }

    /// <summary>
    /// Configures the signing credentials provider.
    /// </summary>
    /// <param name="builder">The outbound client builder.</param>
    /// <param name="providerFactory">The signing credentials provider factory.</param>
    /// <returns>The outbound client builder.</returns>
    public static IJwtCreatorBuilder ConfigureSigningCredentialsProvider(this IJwtCreatorBuilder builder, Func<IServiceProvider, ISigningCredentialsProvider> providerFactory)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));
        if (providerFactory is null) throw new ArgumentNullException(nameof(providerFactory));

        // The factory is wrapped in a lambda, so the provider is only created when the options
        // invoke it, and each invocation calls the factory again.
        builder.Services.AddSingleton<IConfigureOptions<JwtCreatorOptions>>(serviceProvider => new ConfigureNamedOptions<JwtCreatorOptions>(builder.Name, options => options.SetSigningCredentialsProvider(() => providerFactory(serviceProvider))));

        return builder;
    }

    /// <summary>
    /// Configures the token descriptor.
    /// </summary>
    /// <param name="builder">The outbound client builder.</param>
    /// <param name="configure">The function to configure the token descriptor.</param>
    /// <returns>The outbound client builder.</returns>
    public static IJwtCreatorBuilder ConfigureTokenDescriptor(this IJwtCreatorBuilder builder, Func<SecurityTokenDescriptor, Task> configure)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));

        // The action is asynchronous and is only stored here; it runs later, against each token
        // descriptor the options are applied to.
        builder.Services.Configure<JwtCreatorOptions>(builder.Name, options => options.AddTokenDescriptorAction(configure));

        return builder;
    }

    /// <summary>
    /// Configures the token descriptor with <see cref="IServiceProvider"/> parameter.
    /// </summary>
    /// <param name="builder">The outbound client builder.</param>
    /// <param name="configure">The function to configure the token descriptor.</param>
    /// <returns>The outbound client builder.</returns>
    public static IJwtCreatorBuilder ConfigureTokenDescriptor(this IJwtCreatorBuilder builder, Func<SecurityTokenDescriptor, IServiceProvider, Task> configure)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));
        if (configure is null) throw new ArgumentNullException(nameof(configure));

        // The descriptor action closes over the service provider that resolved this
        // IConfigureOptions, so services are looked up from that provider and not per request.
        builder.Services.AddSingleton<IConfigureOptions<JwtCreatorOptions>>(serviceProvider => new ConfigureNamedOptions<JwtCreatorOptions>(builder.Name, options => options.AddTokenDescriptorAction(descriptor => configure(descriptor, serviceProvider))));

        return builder;
    }
}
