/*
 * Bundles response compression, using Brotli and Gzip providers, and optional response caching
 * behind one options object. AddStaticCompression stores the configured options as a singleton and
 * registers the services. UseStaticCompression reads that singleton back to add the matching
 * middleware, so it only works after AddStaticCompression has run.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace WE.Flow.Html.Core.Optional.Middleware;

public class StaticCompressionOptions
{
  public IList<String>? MimeTypes { get; set; }
  public bool EnableForHttps { get; set; }
  public bool UseResponseCaching { get; set; }
}
public static class StaticCompressionExtensions
{
  public static void AddStaticCompression(this IServiceCollection services,
    Action<StaticCompressionOptions>? configureOptions = null)
  {
    StaticCompressionOptions options = new StaticCompressionOptions();
    // With no delegate, HTTPS compression and response caching both stay off.
    configureOptions?.Invoke(options);
    services.AddSingleton(options);

    services.AddResponseCompression((rcOptions) =>
    {
      rcOptions.EnableForHttps = options.EnableForHttps;
      rcOptions.Providers.Add<BrotliCompressionProvider>();
      rcOptions.Providers.Add<GzipCompressionProvider>();
      rcOptions.MimeTypes = options.MimeTypes;
    });

    if (options.UseResponseCaching)
    {
      services.AddResponseCaching();
    }
  }

  public static IApplicationBuilder UseStaticCompression(this IApplicationBuilder app)
  {
    ArgumentNullException.ThrowIfNull(app);
    StaticCompressionOptions options = app.ApplicationServices.GetRequiredService<StaticCompressionOptions>();
    app.UseResponseCompression();
    // Using the same flag that decided registration keeps the caching middleware paired with the
    // services it needs.
    if (options.UseResponseCaching)
    {
      app.UseResponseCaching();
    }
    return app;
  }
}
