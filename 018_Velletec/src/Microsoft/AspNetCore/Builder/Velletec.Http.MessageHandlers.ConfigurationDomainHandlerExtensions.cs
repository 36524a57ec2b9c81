using Microsoft.Extensions.Options;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Http.MessageHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Builder;

/// <summary>
/// <see cref="IHttpClientBuilder"/> extension methods.
/// </summary>
public static partial class VelletecMessageHandlersHttpClientBuilderExtensions
{
    /// <summary>
    /// Adds the <see cref="ConfigurationDomainHandler"/> message handler to the <see cref="HttpClient"/>.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <returns>The builder.</returns>
    public static IHttpClientBuilder AddConfigurationDomainHandler(this IHttpClientBuilder builder) =>
        builder.AddConfigurationDomainHandler((_, _) =>
        {
        });

    /// <summary>
    /// Adds the <see cref="ConfigurationDomainHandler"/> message handler to the <see cref="HttpClient"/>.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="configure">The configure action.</param>
    /// <returns>The builder.</returns>
    public static IHttpClientBuilder AddConfigurationDomainHandler(this IHttpClientBuilder builder, Action<ConfigurationDomainHandlerOptions> configure)
    {
        if (configure == null)
        {
            throw new ArgumentNullException(nameof(configure));
        }

        return builder.AddConfigurationDomainHandler((_, options) => configure(options));
    }

    /// <summary>
    /// Adds the <see cref="ConfigurationDomainHandler"/> message handler to the <see cref="HttpClient"/>.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="configure">The configure action.</param>
    /// <returns>The builder.</returns>
    public static IHttpClientBuilder AddConfigurationDomainHandler(this IHttpClientBuilder builder,
        Action<IServiceProvider, ConfigurationDomainHandlerOptions> configure)
    {
        if (builder == null)
        {
            throw new ArgumentNullException(nameof(builder));
        }

        if (configure == null)
        {
            throw new ArgumentNullException(nameof(configure));
        }

        builder.AddHttpMessageHandler(serviceProvider =>
        {
            // A fresh copy of the options registered in the container is the starting point;
            // otherwise defaults are built. The configure action then edits that copy.
            var options = serviceProvider.GetService<IOptionsFactory<ConfigurationDomainHandlerOptions>>()?.Create(Options.DefaultName);
            if (options == null)
            {
                options = new ConfigurationDomainHandlerOptions();
            }

            // The configure action runs each time a handler is created, against the options
            // obtained just above.
            configure(serviceProvider, options);

            // A provider from the container is used only when none was configured; if neither
            // exists, GetRequiredService throws when the handler is built.
            options.DomainIdProvider ??= serviceProvider.GetRequiredService<IConfigurationDomainIdProvider>();

            // Options.Create wraps the already-configured instance, so the handler sees exactly
            // these values.
            return new ConfigurationDomainHandler(Options.Create(options));
        });

        return builder;
    }
}
