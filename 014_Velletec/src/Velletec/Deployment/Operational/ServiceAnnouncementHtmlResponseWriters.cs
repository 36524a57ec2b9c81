using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using Velletec.Deployment.Operational.Options;
using System.Net;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace Velletec.Deployment.Operational;

/// <summary>
/// Browser counterpart of <see cref="ServiceAnnouncementApiResponseWriters"/>: a plain HTML page
/// with the announcement's title and text, and the same status codes.
/// </summary>
public static class ServiceAnnouncementHtmlResponseWriters
{
    public static Task WriteIsRelocatedResponseAsync(HttpContext context, ServiceIsRelocatedAnnouncement announcement)
    {
        // Remove first for the same reason as in the API writer: a Location set earlier is replaced.
        context.Response.Headers.Remove(HeaderNames.Location);
        context.Response.Headers.Append(HeaderNames.Location, announcement.RelocatedUrl);
        string url = HtmlEncoder.Default.Encode(announcement.RelocatedUrl);
        string body = $"<p>{HtmlEncoder.Default.Encode(announcement.Text)}</p><p><a href=\"{url}\">{url}</a></p>";
        return WriteHtmlAsync(context, HttpStatusCode.Moved, announcement.Title, body);
    }

    public static Task WriteUnderMaintenanceResponseAsync(HttpContext context, ServiceUnderMaintenanceAnnouncement announcement) =>
        WriteHtmlAsync(context, HttpStatusCode.ServiceUnavailable, announcement.Title,
            $"<p>{HtmlEncoder.Default.Encode(announcement.Text)}</p>");

    private static Task WriteHtmlAsync(HttpContext context, HttpStatusCode statusCode, string title, string body)
    {
        // Status and content type go before the body, since the first write sends the headers.
        context.Response.StatusCode = (int)statusCode;
        context.Response.ContentType = "text/html; charset=utf-8";
        string encodedTitle = HtmlEncoder.Default.Encode(title);
        return context.Response.WriteAsync(
            $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{encodedTitle}</title></head>" +
            $"<body><h1>{encodedTitle}</h1>{body}</body></html>");
    }
}
