/*
 * Extends the base default context with details of the current HTTP request: the remote IP
 * address, the user agent and, when present, the X-Forwarded-For header. Outside a request the
 * accessor yields no context, and only the base entries are returned.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using Velletec.SysLog.Client.Providers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletec.SysLog.Client.Http.Providers
{
    public class HttpContextDefaultContextProvider : DefaultContextProvider
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public HttpContextDefaultContextProvider(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        }

        public override IEnumerable<KeyValuePair<string, string>> Get()
        {
            var httpContext = _httpContextAccessor.HttpContext;

            if (httpContext == null)
            {
                return base.Get();
            }
            
            // Union drops only pairs that are equal in both key and value, so a base entry with
            // the same key but a different value is kept alongside the new one. A missing
            // connection address still adds the entry, with a null value.
            IEnumerable<KeyValuePair<string, string>> properties = base.Get()
                .Union(new Dictionary<string, string>
                {
                    { "#UserHostAddress", GetRemoteIpAddress(httpContext) },
                    { "#UserHostAgent", GetUserAgent(httpContext) }
                });

            string proxyAddresses = GetForwardedFor(httpContext);

            if (proxyAddresses != null)
            {
                properties = properties.Append(new KeyValuePair<string, string>("#UserProxyAddresses", proxyAddresses));
            }

            return properties;
        }

        private static string GetForwardedFor(HttpContext context)
        {
            if (!context.Request.Headers.TryGetValue(
                "X-Forwarded-For", out StringValues forwardedFor))
            {
                return null;
            }

            return forwardedFor.ToString();
        }

        protected virtual string GetRemoteIpAddress(HttpContext context)
        {
            return context.Connection?.RemoteIpAddress?.ToString();
        }

        protected virtual string GetUserAgent(HttpContext context)
        {
            if (!context.Request.Headers.TryGetValue(HeaderNames.UserAgent, out StringValues userAgent))
            {
                // A request without the header still produces an entry with this placeholder.
                return "<Unknown>";
            }

            return userAgent.ToString();
        }
    }
}
