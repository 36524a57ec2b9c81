using Microsoft.Extensions.Options;
using Velletec.Http.MessageHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Builder;

/// <summary>
/// <see cref="IHttpClientBuilder"/> extension methods.
/// </summary>
public static partial class VelletecMessageHandlersHttpClientBuilderExtensions
{
    /// <summary>
    /// Adds the <see cref="LocalizationHandler"/> message handler to the <see cref="HttpClient"/>.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <returns>The builder.</returns>
    public static IHttpClientBuilder AddLocalizationHandler(this IHttpClientBuilder builder) =>
        builder.AddLocalizationHandler((_, _) =>
        {
        });

    /// <summary>
    /// Adds the <see cref="LocalizationHandler"/> message handler to the <see cref="HttpClient"/>.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="configure">The configure action.</param>
    /// <returns>The builder.</returns>
    public static IHttpClientBuilder AddLocalizationHandler(this IHttpClientBuilder builder, Action<LocalizationHandlerOptions> configure)
    {
        // Guarding here reports the caller's null action under its own name before the
        // two-argument overload is reached.
        if (configure == null)
        {
            throw new ArgumentNullException(nameof(configure));
        }

        return builder.AddLocalizationHandler((_, options) => configure(options));
    }

    /// <summary>
    /// Adds the <see cref="LocalizationHandler"/> message handler to the <see cref="HttpClient"/>.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="configure">The configure action.</param>
    /// <returns>The builder.</returns>
    public static IHttpClientBuilder AddLocalizationHandler(this IHttpClientBuilder builder,
        Action<IServiceProvider, LocalizationHandlerOptions> configure)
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
            // A fresh copy of the registered options; falls back to defaults, whose retriever reads
            // the current cultures, when no options are registered.
            var options = serviceProvider.GetService<IOptionsFactory<LocalizationHandlerOptions>>()?.Create(Options.DefaultName);
            if (options == null)
            {
                options = new LocalizationHandlerOptions();
            }

            // No container fallback follows, because the default options already supply a culture
            // retriever.
            configure(serviceProvider, options);

            // Wrapping via Options.Create bypasses the options pipeline, so only the edits made
            // above apply.
            return new LocalizationHandler(Options.Create(options));
        });

        return builder;
    }
}
