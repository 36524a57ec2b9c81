using Microsoft.Extensions.Options;
using System.Net.Http.Headers;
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
    /// Adds the <see cref="UserAgentHandler"/> message handler to the <see cref="HttpClient"/>.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <returns>The builder.</returns>
    public static IHttpClientBuilder AddUserAgentHandler(this IHttpClientBuilder builder) =>
        builder.AddUserAgentHandler((_, _) =>
        {
        });

    /// <summary>
    /// Adds the <see cref="UserAgentHandler"/> message handler to the <see cref="HttpClient"/>.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="configure">The configure action.</param>
    /// <returns>The builder.</returns>
    public static IHttpClientBuilder AddUserAgentHandler(this IHttpClientBuilder builder, Action<UserAgentHandlerOptions> configure)
    {
        // Guarding here reports the caller's null action under its own name before the
        // two-argument overload is reached.
        if (configure == null)
        {
            throw new ArgumentNullException(nameof(configure));
        }

        return builder.AddUserAgentHandler((_, options) => configure(options));
    }

    /// <summary>
    /// Adds the <see cref="UserAgentHandler"/> message handler to the <see cref="HttpClient"/>.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="configure">The configure action.</param>
    /// <returns>The builder.</returns>
    public static IHttpClientBuilder AddUserAgentHandler(this IHttpClientBuilder builder,
        Action<IServiceProvider, UserAgentHandlerOptions> configure)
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
            // A fresh copy of the registered options serves as the base; the configure action then
            // edits that copy before the fallback below.
            var options = serviceProvider.GetService<IOptionsFactory<UserAgentHandlerOptions>>()?.Create(Options.DefaultName);
            if (options == null)
            {
                options = new UserAgentHandlerOptions();
            }

            configure(serviceProvider, options);

            // Only when configuration supplied no retriever is IConfigurationManager required; if
            // it is unregistered, building the handler throws.
            if (options.UserAgentRetriever == null)
            {
                // The application key is read once per handler creation and captured, so later
                // changes to it are not seen by this handler.
                var applicationKey = serviceProvider.GetRequiredService<IConfigurationManager>().ApplicationKey;
                options.UserAgentRetriever ??= () => applicationKey;
            }

            return new UserAgentHandler(Options.Create(options));
        });

        return builder;
    }
}
