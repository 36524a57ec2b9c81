/*
 * Supplies Content-Type values for static files. It forces a UTF-8 charset on JavaScript and CSS
 * and serves .properties and .ftl files as raw binary. Every other extension goes to the
 * framework's extension map.
 */
using Microsoft.AspNetCore.StaticFiles;
using System.Diagnostics.CodeAnalysis;

namespace WE.Flow.Html.Core.Optional.ContentType
{
    public class Utf8CharsetContentTypeProvider : IContentTypeProvider
    {
        private readonly IContentTypeProvider _defaultProvider = new FileExtensionContentTypeProvider();
        public bool TryGetContentType(string subpath, [NotNullWhen(true)] out string? contentType)
        {
            // Lowercasing makes the match case-insensitive, so app.JS is labelled as JavaScript;
            // the lowered path also goes to the default provider.
            subpath = subpath.ToLower();
            if (subpath.EndsWith(".js") || subpath.EndsWith(".mjs"))
            {
                contentType = "application/javascript; charset=utf-8";
                return true;
            }
            else if (subpath.EndsWith(".css"))
            {
                contentType = "text/css; charset=utf-8";
                return true;
            }
            else if (subpath.EndsWith(".properties") || subpath.EndsWith(".ftl"))
            {
                contentType = "application/octet-stream";
                return true;
            }
            else
            {
                return _defaultProvider.TryGetContentType(subpath, out contentType);
            }
        }
    }
}
