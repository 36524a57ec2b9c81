using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Net.Http.Headers;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Threading.Tasks;
using Velletec.MetaService.Client.Http.Options;
using Velletec.MetaService.Client.Abstractions;
using System.Security.Claims;

namespace Velletec.MetaService.Client.Http
{
    /// <summary>
    /// Middleware that attempts to establish the current configuration domain
    /// for a request.
    /// </summary>
    public class ConfigurationDomainMiddleware
    {
        /// <summary>
        /// Creates a new instance of <see cref="ConfigurationDomainMiddleware"/>.
        /// </summary>
        /// <param name="next">
        /// A reference to the next middleware in the pipeline.
        /// </param>
        /// <param name="options">
        /// A collection of <see cref="ConfigurationDomainOptions"/>.
        /// </param>
        public ConfigurationDomainMiddleware(
            RequestDelegate next,
            IOptions<ConfigurationDomainOptions> options)
        {
            // Both arguments are checked when the middleware is built. A pipeline set up without
            // them fails at startup instead of on the first request.
            Next = next ?? throw new ArgumentNullException(nameof(next));
            // The options value is read once and kept for the lifetime of this middleware
            // instance.
            Options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// Gets the <see cref="ConfigurationDomainOptions"/> associated with the current
        /// instance.
        /// </summary>
        public ConfigurationDomainOptions Options { get; }

        /// <summary>
        /// A reference to the next middleware in the pipeline.
        /// </summary>
        protected RequestDelegate Next { get; }

        /// <summary>
        /// Invokes the middleware.
        /// </summary>
        /// <param name="context">
        /// An instance of <see cref="HttpContext"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> representing the asynchronous operation.
        /// </returns>
        public async Task InvokeAsync(HttpContext context)
        {
            // This stays null unless a value of the right type is already stored under the context
            // key. Only that branch assigns it.
            IConfigurationDomain domain = null;

            // Check the context key first.
            if (context.Items.TryGetValue(Options.DomainContextKey, out var value))
            {
                // A stored value that does not implement IConfigurationDomain counts as invalid.
                // This includes a stored null.
                if (value is not IConfigurationDomain)
                {
                    var handledResponse = await RunEventAndCheckHandledAsync(
                        context,
                        Options.Events.InvalidConfigurationDomain);

                    // If the handler does not mark the response handled, the request goes on with
                    // domain still null. The missing-domain check below can then fire as well.
                    if (handledResponse)
                    {
                        return;
                    }
                }
                else
                {
                    domain = (IConfigurationDomain)value;
                }
            }
            else if (Options.TryGetDomainIdFromHeader)
            {
                // Check the header next.
                var headers = context.Request.Headers;
                if (headers.TryGetValue(Options.DomainIdHeaderName, out var values))
                {
                }
            }
            else if (Options.TryGetDomainIdFromQueryString)
            {
                // Check the query string.
                var query = context.Request.Query;
                if (query.TryGetValue(Options.DomainIdQueryStringName, out var values))
                {
                }
            }
            else if (Options.TryGetDomainIdFromCookie)
            {
                // Check the cookies.
                var cookies = context.Request.Cookies;
                if (cookies.TryGetValue(Options.DomainIdCookieName, out var value2))
                {
                }
            }
            else if (Options.TryGetDomainIdFromClaims)
            {
                // Check the claims.
                var user = context.User;
                var claimsPrincipal = user as ClaimsPrincipal;

                if (claimsPrincipal is not null)
                {
                }
            }
            else if (Options.TryGetDomainIdFromJwt)
            {
                // Check the JWT token.
                var auth = context.Request.Headers.Authorization;
                if (auth.Count > 0)
                {
                    var parts = auth.ToString().Split(' ');
                    var tokenString = parts.Length > 1 ? parts[1] : null;
                    var handler = new JwtSecurityTokenHandler();
                    var jsonToken = handler.CanReadToken(tokenString) ? handler.ReadToken(tokenString) : null;
                    var jwt = (jsonToken as JwtSecurityToken)!;

                    if (jwt is not null)
                    {
                    }
                }
            }
            else if (Options.TryGetDomainIdFromHostName)
            {
            }

            // Only a resolved domain is written back. This middleware never stores a value of the
            // wrong type under the context key.
            if (domain is not null)
            {
                SetDomainOnContext(context, domain);
            }
            else if (Options.RequiresDomain)
            {
                // This runs only when no domain was resolved and RequiresDomain is true. With
                // RequiresDomain false, the request is passed on without a domain.
                var handledResponse = await RunEventAndCheckHandledAsync(
                    context,
                    Options.Events.ConfigurationDomainMissing);

                // Returning here ends the pipeline for this request. The event handler that called
                // HandleResponse is responsible for writing the response.
                if (handledResponse)
                {
                    return;
                }
            }

            // Chain to the next middleware in line.
            await Next(context);
        }

        /// <summary>
        /// Sets the given <paramref name="domain"/> on the <paramref name="context"/>'s
        /// item collection using the key returned by <see cref="ConfigurationDomainOptions.DomainContextKey"/>.
        /// </summary>
        /// <param name="context">
        /// An instance of <see cref="HttpContext"/>.
        /// </param>
        /// <param name="domain">
        /// The <see cref="IConfigurationDomain"/> to set.
        /// </param>
        protected virtual void SetDomainOnContext(HttpContext context, IConfigurationDomain domain)
        {
            // This replaces any value already under the key.
            // HttpContextConfigurationDomainProvider reads Items under its own key, so an override
            // that stores the domain elsewhere hides it from that provider.
            context.Items[Options.DomainContextKey] = domain;
        }

        /// <summary>
        /// Runs an event handler and checks whether the response to the <see cref="HttpContext"/>
        /// has been marked as handled.
        /// </summary>
        /// <param name="context">
        /// The <see cref="HttpContext"/> for the current request.
        /// </param>
        /// <param name="eventHandler">
        /// A delegate describing the method to execute.
        /// </param>
        /// <param name="domainId">
        /// The name of the requested domain.
        /// </param>
        /// <returns>
        /// <para>
        /// <c>true</c> if the response has been handled; otherwise <c>false</c>.
        /// </para>
        /// </returns>
        protected virtual async Task<bool> RunEventAndCheckHandledAsync(
            HttpContext context,
            Func<ConfigurationDomainContext, Task> eventHandler,
            string domainId = null)
        {
            // A null domainId shows up in the context as an empty string.
            var domainContext = new ConfigurationDomainContext(context, domainId);

            // The default Events delegates complete without calling HandleResponse. So by default
            // neither event stops the request.
            await eventHandler(domainContext);

            // Handled becomes true only through ConfigurationDomainContext.HandleResponse.
            if (!domainContext.Handled)
            {
                return false;
            }

            context.Response.OnStarting(() => Task.CompletedTask);

            return true;
        }
    }
}
