/*
 * Serves files from the dist folder at the /dist URL path, using the versioned-asset cache headers
 * so successful responses are cached long term.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using System;
using System.IO;
using WE.Flow.Html.Core.Optional.ContentType;

namespace WE.Flow.Html.Core.Optional.Middleware
{
  public static class DistFolderBuilderExtensions
  {
    public static IApplicationBuilder UseDistFolder(this IApplicationBuilder app)
    {
      ArgumentNullException.ThrowIfNull(app);

      // The folder comes from the process working directory at startup, not the content root, so
      // launching the process from another directory changes which files are served.
      app.UseStaticFiles(new StaticFileOptions
      {
        FileProvider = new PhysicalFileProvider(
              Path.Combine(Directory.GetCurrentDirectory(), "dist")),
        RequestPath = new PathString("/dist"),
        ContentTypeProvider = new Utf8CharsetContentTypeProvider(),
        OnPrepareResponse = StaticFilesCacheHelper.SetCacheHeadersForVersionedAssets
      });
      return app;
    }
  }
}
