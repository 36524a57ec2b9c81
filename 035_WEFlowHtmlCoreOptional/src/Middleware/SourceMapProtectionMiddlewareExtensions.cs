using Microsoft.AspNetCore.Builder;

namespace WE.Flow.Html.Core.Optional.Middleware;
public static class SourceMapProtectionMiddlewareExtensions
{
  /// <summary>
  /// Use our source map protection middleware
  /// </summary>
  public static IApplicationBuilder UseSourceMapProtection(
    this IApplicationBuilder builder)
  {
    // Register this before static files, or map files are served before the check.
    return builder.UseMiddleware<SourceMapProtectionMiddleware>();
  }
}
