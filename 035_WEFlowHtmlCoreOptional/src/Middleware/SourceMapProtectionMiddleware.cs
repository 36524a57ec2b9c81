/*
 * Refuses requests for .map files with 403 Forbidden outside the Development and WSL environments,
 * unless the request's domain has the Flow_SourceMaps feature turned on; every other request
 * passes straight to the next component.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Velletec.MetaService.Client.Abstractions;
using System.IO;
using System.Threading.Tasks;
using WE.Flow.Html.Core.Optional.Helpers;
using WE.Flow.Html.Helpers;

namespace WE.Flow.Html.Core.Optional.Middleware;
public class SourceMapProtectionMiddleware
{
  private readonly RequestDelegate _next;
  private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment _environment;

  public SourceMapProtectionMiddleware(RequestDelegate next, Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment)
  {
    _next = next;
    _environment = environment;
  }

  public async Task InvokeAsync(HttpContext context, IConfigurationManager configurationManager)
  {
    if (!_environment.IsDevelopment() && !_environment.IsEnvironment("WSL"))
    {
      string path = context.Request.Path;
      // The extension is lower-cased, so a path ending in .MAP is treated as a source map too; a
      // path with no extension yields an empty string and passes through.
      string ext = Path.GetExtension(path).ToLowerInvariant();
      bool isSourceMap = ext == ".map";
      if (isSourceMap)
      {
        bool hideSourceMaps = true; // By default we do not allow source maps
        // If no domain can be resolved, the default stays true and the map is refused.
        IConfigurationDomain? domain = await DomainHelperLite.GetDomainAsync(context.Request, configurationManager);
        if (domain is not null)
        {
          IConfigurationReader configurationReader = await configurationManager.GetReaderAsync(domain);
          FeatureControlLite featureControl = new(configurationReader);
          // This reads Common.Features.Flow_SourceMaps; a missing or unparsable value counts as
          // off, so the map stays hidden.
          bool allowSourceMaps = await featureControl.HasFeatureAsync("Flow_SourceMaps");
          hideSourceMaps = !allowSourceMaps;
        }
        if (hideSourceMaps)
        {
          // No body is written and _next is skipped, so the file is never served.
          context.Response.StatusCode = (int)System.Net.HttpStatusCode.Forbidden;
          return;// STOP here
        }
      }
    }
    await _next(context);
  }
}
