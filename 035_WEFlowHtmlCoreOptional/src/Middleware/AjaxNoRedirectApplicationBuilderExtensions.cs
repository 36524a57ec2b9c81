/*
 * Registers the Ajax redirect-suppression middleware and returns the same builder so further
 * registrations can be chained.
 */
using Microsoft.AspNetCore.Builder;
using System;

namespace WE.Flow.Html.Core.Optional.Middleware
{
    public static class AjaxNoRedirectApplicationBuilderExtensions
    {
        public static IApplicationBuilder UseAjaxNoCrossDomainRedirect(this IApplicationBuilder app)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }
            // Only 302 responses from components added after this call are caught, because the
            // middleware checks the status after the rest of the pipeline has run.
            app.UseMiddleware<AjaxNoCrossDomainRedirectMiddleware>();
            return app;
        }
    }
}
