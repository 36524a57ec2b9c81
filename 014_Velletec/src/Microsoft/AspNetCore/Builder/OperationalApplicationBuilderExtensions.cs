/*
 * Adds the service-announcement middleware to an ASP.NET Core pipeline; the callback overload
 * fills a fresh options object and delegates to the second overload, which substitutes defaults
 * for null options and passes them to the middleware's constructor.
 */
using System;
using Microsoft.Extensions.Options;
using Velletec.Deployment.Operational;
using Velletec.Deployment.Operational.Options;

namespace Microsoft.AspNetCore.Builder
{
    public static class OperationalApplicationBuilderExtensions
    {
        public static IApplicationBuilder UseServiceAnnouncement(this IApplicationBuilder app, Action<ServiceAnnouncementOptions> configure)
        {
            if (configure == null)
            {
                throw new ArgumentNullException(nameof(configure));
            }

            var options = new ServiceAnnouncementOptions();
            configure(options);

            return app.UseServiceAnnouncement(options);
        }

        public static IApplicationBuilder UseServiceAnnouncement(this IApplicationBuilder app, ServiceAnnouncementOptions options = default)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            options ??= new ServiceAnnouncementOptions();

            // Wrapped so it fills the middleware's IOptions parameter; the other constructor
            // arguments come from the application's services.
            return app.UseMiddleware<ServiceAnnouncementMiddleware>(Microsoft.Extensions.Options.Options.Create(options));
        }
    }
}
