/*
 * Implements a double-submit token check: a random token is kept in a cookie that page script can
 * read, and a request passes only when the same value comes back in a header or form field.
 * SetCookieIfNeeded issues the cookie once and leaves an existing one alone. IsValid and
 * IsValidUsingField compare the cookie with the header or the field. IsSafeVerb reports whether a
 * verb is GET, HEAD or OPTIONS.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.WebUtilities;
using System;
using System.Linq;
using System.Net.Http;
using HttpCookieOptions = Microsoft.AspNetCore.Http.CookieOptions;
using HttpMethod = System.Net.Http.HttpMethod;

namespace WE.Flow.Html.Core.Optional.Antiforgery
{
    public class AntiforgeryHelper
    {
        private static readonly HttpMethod[] safeVerbs = [HttpMethod.Get, HttpMethod.Head, HttpMethod.Options];

        private readonly string _cookieName;
        private readonly string _headerName;
        private readonly string _fieldName;
        /// <summary>
        /// The header and the form field share one name, "X-" plus the cookie name, so the default
        /// gives X-LEGACY-TOKEN for both.
        /// </summary>
        public AntiforgeryHelper(string cookieName = "LEGACY-TOKEN")
        {
            _cookieName = cookieName;
            _headerName = "X-" + _cookieName;
            _fieldName = "X-" + _cookieName;
        }
        private string GenerateToken()
        {
            // 64 random bytes become an 86-character Base64Url string (64 × 4 / 3 rounded up, no
            // padding), which needs no escaping in a cookie.
            var antiforgeryToken = System.Security.Cryptography.RandomNumberGenerator.GetBytes(64);
            return WebEncoders.Base64UrlEncode(antiforgeryToken);
        }
        public void SetCookieIfNeeded(Microsoft.AspNetCore.Http.HttpRequest request, Microsoft.AspNetCore.Http.HttpResponse response)
        {
            // An existing cookie is kept so its token stays stable. HttpOnly stays off so page
            // script can read the value and send it back in the header.
            if (!request.Cookies.ContainsKey(_cookieName))
            {
                response.Cookies.Append(_cookieName, GenerateToken(),
                    new HttpCookieOptions
                    {
                        HttpOnly = false,
                        IsEssential = true,
                        SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax,
                        Secure = request.IsHttps
                    });
            }
        }

        private string GetTokenFromCookie(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            if (request.Cookies.TryGetValue(_cookieName, out var cookieValue))
            {
                if (cookieValue != null)
                {
                    return cookieValue;
                }
            }

            return string.Empty;
        }

        private string GetTokenFromHeader(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            return request.Headers[_headerName].ToString();
        }

        private string GetTokenFromField(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            // Form is read only for form content types, since accessing Request.Form on other
            // bodies throws.
            if (request.HasFormContentType && request.Form.ContainsKey(_fieldName))
            {
                return request.Form[_fieldName].ToString();
            }

            return string.Empty;
        }

        public bool IsValid(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            var cookieToken = GetTokenFromCookie(request);
            var headerToken = GetTokenFromHeader(request);

            // The empty check matters: with no cookie and no header, both sides are empty strings
            // and would otherwise compare equal.
            return !string.IsNullOrEmpty(cookieToken) && cookieToken == headerToken;
        }

        public bool IsValidUsingField(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            var cookieToken = GetTokenFromCookie(request);
            var fieldToken = GetTokenFromField(request);

            return !string.IsNullOrEmpty(cookieToken) && cookieToken == fieldToken;
        }

        public bool IsSafeVerb(string verb)
        {
            return safeVerbs.Contains(new HttpMethod(verb));
        }

    }
}
