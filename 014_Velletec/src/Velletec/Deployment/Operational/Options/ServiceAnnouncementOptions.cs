/*
 * Holds the middleware's hooks: a predicate that lets requests bypass announcements, and two
 * writers for maintenance and relocation responses. The default writers choose API output or HTML
 * output from the request's Accept header. The default predicate skips requests whose path starts
 * with one of the listed segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Net.Http.Headers;

namespace Velletec.Deployment.Operational.Options
{
    public class ServiceAnnouncementOptions
    {
        private static readonly IReadOnlyList<MediaType> ApiMediaTypes = new List<MediaType>
        {
            new("*/*"),
            new("application/json"),
            new("application/xml"),
        };
        
        /// <summary>
        /// Matched by whole path segments, ignoring case, so "/api/v1/operationalX" is not excluded
        /// even though it shares the text prefix.
        /// </summary>
        private static readonly IReadOnlyList<string> ExcludeUrlPaths = new List<string>
        {
            "/api/v1/operational",
            "/WCS.Dashboard",
        };

        private static Task DefaultUnderMaintenanceWriter(HttpContext context, ServiceUnderMaintenanceAnnouncement announcement)
        {
            return IsApiRequest(context)
                ? ServiceAnnouncementApiResponseWriters.WriteUnderMaintenanceResponseAsync(context, announcement)
                : ServiceAnnouncementHtmlResponseWriters.WriteUnderMaintenanceResponseAsync(context, announcement);
        }

        private static Task DefaultIsRelocatedWriter(HttpContext context, ServiceIsRelocatedAnnouncement announcement)
        {
            return IsApiRequest(context)
                ? ServiceAnnouncementApiResponseWriters.WriteIsRelocatedResponseAsync(context, announcement)
                : ServiceAnnouncementHtmlResponseWriters.WriteIsRelocatedResponseAsync(context, announcement);
        }

        private static bool IsApiRequest(HttpContext context)
        {
            string[] acceptHeaderValues = context.Request.Headers.GetCommaSeparatedValues(HeaderNames.Accept);

            // A request with no Accept header, or an empty one, is treated as an API client.
            if (acceptHeaderValues.Length == 0)
            {
                return true;
            }

            // Any list of several types goes to the HTML writer, even one that includes
            // application/json.
            if (acceptHeaderValues.Length > 1)
            {
                return false;
            }

            // Only reached with exactly one value; quality parameters are parsed as part of that
            // media type. The API types are tested against the request's type (not the other way
            // round), so "*/*" and "application/*" count as API while "text/html" does not.
            var requestMediaType = new MediaType(acceptHeaderValues[0]);

            return ApiMediaTypes.Any(apiMediaType => apiMediaType.IsSubsetOf(requestMediaType));
        }
        
        /// <summary>
        /// Setting this to null disables exclusion, because the middleware treats a null predicate
        /// as false.
        /// </summary>
        public Func<HttpContext, bool> ExcludeFromServiceAnnouncement { get; set; } = context =>
        {
            PathString path = context.Request.Path;

            return ExcludeUrlPaths.Any(x => path.StartsWithSegments(x));
        };

        /// <summary>
        /// Replaceable. The middleware calls it with the announcement it built and then returns
        /// without running the rest of the pipeline.
        /// </summary>
        public Func<HttpContext, ServiceUnderMaintenanceAnnouncement, Task> UnderMaintenanceWriter { get; set; }
            = DefaultUnderMaintenanceWriter;
        
        public Func<HttpContext, ServiceIsRelocatedAnnouncement, Task> IsRelocatedWriter { get; set; }
            = DefaultIsRelocatedWriter;
    }
}
