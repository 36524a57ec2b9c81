/*
 * Carries an authorization context in the "authorizationcontext" request header as URL-encoded
 * JSON: the getter decodes the header and builds a context, and the setter serializes, encodes and
 * writes it back, so the two round-trip.
 */
using Cosmos.Authorization;
using System.Web;
using Microsoft.AspNetCore.Http;

namespace Cosmos.AspNetCore.Http;

public static class HttpRequestExtensions
{
    public static AuthorizationContext GetAuthorizationContext(this HttpRequest request)
    {
        if (request == null)
            throw new ArgumentNullException(nameof(request));

        // A missing header yields an empty context rather than null.
        if (!request.Headers.TryGetValue("authorizationcontext", out var authorizationContextHeader))
            return new AuthorizationContext();

        var authorizationContextString = HttpUtility.UrlDecode(authorizationContextHeader!);

        // A blank or whitespace-only decoded value also falls back to an empty context.
        if (!string.IsNullOrWhiteSpace(authorizationContextString))
            return new AuthorizationContext(authorizationContextString);

        return new AuthorizationContext();
    }

    public static void SetAuthorizationContext(this HttpRequest request, AuthorizationContext authorizationContext)
    {
        if (request == null)
            throw new ArgumentNullException(nameof(request));

        // Removing first makes the setter replace the header, so a null or empty context leaves no
        // header at all.
        request.Headers.Remove("authorizationcontext");

        if (authorizationContext is { Count: > 0 })
            request.Headers.Append("authorizationcontext", HttpUtility.UrlEncode(authorizationContext.ToJson()));
    }
}
