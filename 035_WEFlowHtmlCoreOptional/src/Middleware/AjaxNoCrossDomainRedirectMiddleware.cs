using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace WE.Flow.Html.Core.Optional.Middleware
{
    /// <summary>
    /// Middleware to allow to mental with redirects
    /// This middleware must be set high up in the middleware chain to work
    /// If the middleware generates a redirect the middleware will check ajax-no-cross-domain-redirect header
    /// If set to true the server will return status 360 instead of the redirect and clear the Location header
    /// </summary>
    internal class AjaxNoCrossDomainRedirectMiddleware
    {
        private readonly RequestDelegate _next;
        public AjaxNoCrossDomainRedirectMiddleware(RequestDelegate next)
        {
            _next = next ?? throw new ArgumentNullException(nameof(next));
        }
        public async Task InvokeAsync(HttpContext context)
        {
            // The rest of the pipeline runs first, so the final status code can be inspected.
            await _next(context);
            //Test il redirect se reindirizzamento per server 360 se ajax-no-cross-domain-redirect = true
            if (WantsErrorCodeInsteadOfCrossDomainRedirect(context) &&
                WillCauseCrossDomainRedirect(context))
            {
                context.Response.StatusCode = 360;
                // The Location header is cleared so the calling script gets no target to follow.
                context.Response.Headers.Location = Microsoft.Extensions.Primitives.StringValues.Empty;
                context.Response.ContentType = "text/plain";
                await context.Response.WriteAsync("Would cause redirect.");
            }

        }
        private static bool WillCauseCrossDomainRedirect(HttpContext context)
        {
            // Only 302 is rewritten. 301, 303, 307 and 308 pass through unchanged.
            return context.Response.StatusCode == (int)System.Net.HttpStatusCode.Redirect; //302
        }
        private static bool WantsErrorCodeInsteadOfCrossDomainRedirect(HttpContext context)
        {
            // The header must parse as a boolean, ignoring case. A missing, empty or other value
            // keeps the redirect.
            return bool.TryParse(context.Request.Headers["ajax-no-cross-domain-redirect"], out var wantsErrorCode) && wantsErrorCode;
        }
    }
}
