using Velletec.Http.MessageHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Builder;

/// <summary>
/// <see cref="IHttpClientBuilder"/> extension methods.
/// </summary>
public static partial class VelletecMessageHandlersHttpClientBuilderExtensions
{
    /// <summary>
    /// Adds the <see cref="ApiFaultHandler"/> message handler to the <see cref="HttpClient"/>.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <returns>The builder.</returns>
    public static IHttpClientBuilder AddApiFaultHandler(this IHttpClientBuilder builder)
    {
        if (builder == null)
        {
            throw new ArgumentNullException(nameof(builder));
        }

        return builder.AddHttpMessageHandler(() => new ApiFaultHandler());
    }
}
