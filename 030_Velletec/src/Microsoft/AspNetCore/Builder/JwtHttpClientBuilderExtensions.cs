using System;
using Microsoft.Extensions.DependencyInjection;
using Velletec.Security.Authentication.Jwt;

namespace Microsoft.AspNetCore.Builder;

/// <summary>
/// Contains <see cref="IHttpClientBuilder"/> extension methods to configure JWT handler.
/// </summary>
public static class JwtHttpClientBuilderExtensions
{
    /// <summary>
    /// Adds the <see cref="JwtHandler"/> to the <paramref name="builder"/>.
    /// </summary>
    /// <param name="builder">The HTTP client builder.</param>
    /// <param name="options">The JWT handler options.</param>
    /// <returns>The HTTP client builder.</returns>
    public static IHttpClientBuilder AddJwtHandler(this IHttpClientBuilder builder, JwtHandlerOptions? options = null)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));

        // The creator is resolved when the handler is built; with no name, this needs an
        // IJwtCreator registered directly. A null options value is passed to JwtHandler unchanged.
        builder.AddHttpMessageHandler(serviceProvider => new JwtHandler(serviceProvider.GetRequiredService<IJwtCreator>(), options));

        return builder;
    }

    /// <summary>
    /// Adds the <see cref="JwtHandler"/> to the <paramref name="builder"/> with a JWT creator.
    /// </summary>
    /// <param name="builder">The HTTP client builder.</param>
    /// <param name="jwtCreatorName">The name of the JWT creator.</param>
    /// <param name="options">The JWT handler options.</param>
    /// <returns>The HTTP client builder.</returns>
    public static IHttpClientBuilder AddJwtHandler(this IHttpClientBuilder builder, string jwtCreatorName, JwtHandlerOptions? options = null)
    {
        if (builder is null) throw new ArgumentNullException(nameof(builder));
        if (jwtCreatorName is null) throw new ArgumentNullException(nameof(jwtCreatorName));

        // The named creator is created through IJwtCreatorFactory each time the HTTP client
        // factory builds a handler pipeline, and jwtCreatorName must match the name used when the
        // creator was configured.
        builder.AddHttpMessageHandler(serviceProvider => new JwtHandler(serviceProvider.GetRequiredService<IJwtCreatorFactory>().Create(jwtCreatorName), options));

        return builder;
    }
}
