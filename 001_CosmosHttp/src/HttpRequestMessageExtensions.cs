/*
 * Carries an AuthorizationContext on an HttpRequestMessage in one "authorizationcontext" header
 * holding URL-encoded JSON. The setter replaces any existing header, and the getter decodes the
 * first value or falls back to an empty context.
 */
using Cosmos.Authorization;
using System;
using System.Net.Http;
using System.Linq;
using System.Web;

namespace Cosmos.Http
{
    public static class HttpRequestMessageExtensions
    {
        public static AuthorizationContext GetAuthorizationContext(this HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // When the header is absent, values stays null, so the null-conditional below yields
            // null and an empty context is returned.
            request.Headers.TryGetValues("authorizationcontext", out var values);

            string authorizationContextEncodedString = values?.FirstOrDefault();

            if (string.IsNullOrWhiteSpace(authorizationContextEncodedString))
            {
                return new AuthorizationContext();
            }

            var authorizationContextString = HttpUtility.UrlDecode(authorizationContextEncodedString);

            // Decoding can still leave only whitespace, for example "+" becomes a space, so the
            // value is checked again.
            if (!string.IsNullOrWhiteSpace(authorizationContextString))
            {
                return new AuthorizationContext(authorizationContextString);
            }
            else
            {
                return new AuthorizationContext();
            }
        }

        public static void SetAuthorizationContext(this HttpRequestMessage request, AuthorizationContext authorizationContext)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Removing first keeps a single value, because Add would append. A null or empty
            // context leaves the header absent.
            request.Headers.Remove("authorizationcontext");

            if (authorizationContext is not null && authorizationContext.Count > 0)
            {
                request.Headers.Add("authorizationcontext", HttpUtility.UrlEncode(authorizationContext.ToJson()));
            }
        }
    }
}
