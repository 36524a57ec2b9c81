/*
 * Pipeline middleware that runs the antiforgery check on every request, outside MVC. For a method
 * the helper does not treat as safe, and a path outside the whitelist, it picks the field-based
 * check when the path matches `_fieldList` and the standard check otherwise. On failure it writes
 * a plain-text 400 response and never calls the next component. The extension methods register it
 * with supplied options or with defaults.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace WE.Flow.Html.Core.Optional.Antiforgery
{
    public class ValidateAntiforgeryMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly AntiforgeryHelper _antiforgeryHelper;
        private readonly IList<string> _whitelist;
        /// <summary>
        /// Path prefixes whose requests are validated through `IsValidUsingField` instead of
        /// `IsValid`.
        /// </summary>
        private readonly IList<string> _fieldList = new List<string>();

        /// <summary>
        /// `UseMiddleware` supplies `next` from the pipeline, and `options` comes from the extra
        /// argument passed to it.
        /// </summary>
        public ValidateAntiforgeryMiddleware(
            RequestDelegate next,
            ValidateAntiforgeryOptions options)
        {
            _next = next;
            _antiforgeryHelper = new AntiforgeryHelper(options.CookieName);
            _whitelist = options.Whitelist;
        }

        private bool IsWhitelisted(PathString path)
        {
            return _whitelist.Any(w => path.StartsWithSegments(w));
        }

        private bool CheckField(PathString path)
        {
            return _fieldList.Any(f => path.StartsWithSegments(f));
        }

        public async Task InvokeAsync(HttpContext context)
        {
            var httpRequest = context.Request;

            // Safe verbs and whitelisted prefixes skip both checks entirely.
            if (!_antiforgeryHelper.IsSafeVerb(httpRequest.Method) && !IsWhitelisted(httpRequest.Path))
            {
                if (!CheckField(httpRequest.Path))
                {
                    if (!_antiforgeryHelper.IsValid(httpRequest))
                    {
                        await CreateBadRequestResponse(context);
                        // Returning without calling `_next` ends the pipeline here, so no later
                        // middleware or endpoint sees the request.
                        return;
                    }
                }
                else
                {
                    if (!_antiforgeryHelper.IsValidUsingField(httpRequest))
                    {
                        await CreateBadRequestResponse(context);
                        return;
                    }
                }
            }

            await _next(context);
        }

        private static Task CreateBadRequestResponse(HttpContext context)
        {
            // Status and content type are set before writing, since headers cannot change once the
            // body has started.
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            context.Response.ContentType = "text/plain";
            return context.Response.WriteAsync("XSRF validation failed");
        }
    }

    public static class ValidateAntiforgeryMiddlewareExtensions
    {
        public static IApplicationBuilder UseValidateAntiforgery(
            this IApplicationBuilder builder,
            ValidateAntiforgeryOptions options)
        {
            return builder.UseMiddleware<ValidateAntiforgeryMiddleware>(options);
        } 
        
        public static IApplicationBuilder UseValidateAntiforgery(this IApplicationBuilder builder)
        {
            // Falls back to default options: the "LEGACY-TOKEN" cookie and the
            // "/api/v1/operational" whitelist.
            return builder.UseMiddleware<ValidateAntiforgeryMiddleware>(new ValidateAntiforgeryOptions());
        }
    }
}
