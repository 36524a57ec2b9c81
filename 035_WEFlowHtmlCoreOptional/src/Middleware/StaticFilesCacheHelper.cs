/*
 * Supplies OnPrepareResponse callbacks for static files. A 200 response gets public cache headers:
 * 90 days and immutable for versioned assets, or one hour for standard ones. Any other status gets
 * headers that forbid caching.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using System;
using System.Globalization;

namespace WE.Flow.Html.Core.Optional.Middleware
{
    public static class StaticFilesCacheHelper
    {
        public static void SetCacheHeadersForVersionedAssets(StaticFileResponseContext ctx)
        {
            // Only exactly 200 is cached; any other status that reaches this callback takes the
            // no-cache branch.
            if (ctx.Context.Response.StatusCode == 200)
            {
                // Versioned content, 3 months caching
                ctx.Context.Response.Headers.Append("Cache-Control", "public,max-age=7776000,immutable");
                // 7776000 seconds is 90 days, so this Expires date matches max-age; the R format
                // produces an RFC 1123 date.
                ctx.Context.Response.Headers.Append("Expires", DateTime.UtcNow.AddDays(90).ToString("R", CultureInfo.InvariantCulture));
            }
            else
            {
                PreventCaching(ctx); // Shielding 404 file responses from being cached.
            }
        }
        public static void SetCacheHeadersForStandardAssets(StaticFileResponseContext ctx)
        {
            if (ctx.Context.Response.StatusCode == 200)
            {
                // Standard content, 1 hour max caching.
                ctx.Context.Response.Headers.Append("Cache-Control", "public,max-age=3600");
                // 3600 seconds is one hour, matching this Expires value.
                ctx.Context.Response.Headers.Append("Expires", DateTime.UtcNow.AddHours(1).ToString("R", CultureInfo.InvariantCulture));
            }
            else
            {
                PreventCaching(ctx); // Shielding 404 file responses from being cached.
            }
        }
        private static void PreventCaching(StaticFileResponseContext ctx)
        {
            // Append adds values rather than replacing them, so a Cache-Control header set earlier
            // keeps its value alongside these.
            ctx.Context.Response.Headers.Append("Cache-Control", "no-cache,no-store,must-revalidate");
            ctx.Context.Response.Headers.Append("Pragma", "no-cache");
            ctx.Context.Response.Headers.Append("Expires", "0");
        }
    }
}
