/*
 * Writes JSON error responses for service announcements: a relocation answers 301 with a Location
 * header, and maintenance answers 503. Both public methods funnel into WriteErrorAsync, which sets
 * the status code, wraps the message in an ApiError, serializes it and writes it as
 * application/json. The status and headers are set before the body, so the response must not have
 * started when these run.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using Velletec.Deployment.Operational.Options;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;

namespace Velletec.Deployment.Operational;

public static class ServiceAnnouncementApiResponseWriters
{
    public static Task WriteIsRelocatedResponseAsync(HttpContext context, ServiceIsRelocatedAnnouncement announcement)
    {
        // Removing any existing Location first matters because Add throws when the header key is
        // already present.
        context.Response.Headers.Remove(HeaderNames.Location);
        context.Response.Headers.Add(HeaderNames.Location, announcement.RelocatedUrl);
        // Trailing periods are trimmed so exactly one separates text and URL, e.g. "We moved."
        // becomes "We moved. " followed by the URL; empty or null text leaves just the URL.
        string message = string.IsNullOrEmpty(announcement.Text) ? announcement.RelocatedUrl : $"{announcement.Text.TrimEnd('.')}. {announcement.RelocatedUrl}";
        return WriteErrorAsync(context, HttpStatusCode.Moved, message);
    }

    public static Task WriteUnderMaintenanceResponseAsync(HttpContext context, ServiceUnderMaintenanceAnnouncement announcement) =>
        WriteErrorAsync(context, HttpStatusCode.ServiceUnavailable, announcement.Text);

    private static Task WriteErrorAsync(HttpContext context, HttpStatusCode statusCode, string message)
    {
        context.Response.StatusCode = (int)statusCode;
        ApiError error = new ApiError(statusCode, message);
        return WriteErrorAsync(context, error);
    }

    private static Task WriteErrorAsync(HttpContext context, ApiError error)
    {
        // Default serializer options keep the property names as Status, Code and Message.
        var responseBodyJson = JsonSerializer.Serialize(error);
        return WriteJsonAsync(context, responseBodyJson);
    }

    private static Task WriteJsonAsync(HttpContext context, string json)
    {
        context.Response.ContentType = "application/json";
        return context.Response.WriteAsync(json);
    }

    private class ApiError
    {
        public ApiError(HttpStatusCode statusCode, string? message = null)
        {
            Status = (int)statusCode;
            // Code is the enum member name, e.g. "ServiceUnavailable" for 503.
            Code = statusCode.ToString();
            Message = message ?? string.Empty;
        }

        /// <summary>
        /// The status code of the response. 
        /// </summary>
        public int Status { get; }

        /// <summary>
        /// The code. 
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// An error message explaining what went wrong.
        /// </summary>
        public string Message { get; }
    }
}
