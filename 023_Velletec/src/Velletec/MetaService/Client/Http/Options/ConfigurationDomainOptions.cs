using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System;

namespace Velletec.MetaService.Client.Http.Options
{
    /// <summary>
    /// Provides a collection of options for configuring <see cref="ConfigurationDomainMiddleware"/>.
    /// </summary>
    public class ConfigurationDomainOptions
    {
        /// <summary>
        /// This default must match the key used by HttpContextConfigurationDomainProvider, which
        /// defaults to the same string. If they differ, the client cannot find the domain the
        /// middleware stored.
        /// </summary>
        private string _domainContextKey = "Velletec.Domain";
        private string _domainIdCookieName = "metadomain";
        private string _domainIdHeaderName = "X-API-Domain";
        private string _domainIdQueryStringName = "domain";

        /// <summary>
        /// Gets or sets the key used by the <see cref="ConfigurationDomainMiddleware"/> to store
        /// a <see cref="IConfigurationDomain"/> in the current <see cref="HttpContext"/>.
        /// </summary>
        public string DomainContextKey
        {
            get => _domainContextKey;
            set
            {
                // Null and empty values are rejected so that a lookup key always exists. The
                // header, cookie and query string name setters below apply the same rule.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException($"The domain context key cannot be null or empty.", nameof(DomainContextKey));
                }

                _domainContextKey = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the cookie that stores the domain ID. <see cref="TryGetDomainIdFromCookie"/> must be
        /// <c>true</c> for this property to be used.
        /// </summary>
        public string DomainIdCookieName
        {
            get => _domainIdCookieName;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException($"The domain ID cookie name cannot be null or empty.", nameof(DomainIdCookieName));
                }

                _domainIdCookieName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the header that stores the domain ID. <see cref="TryGetDomainIdFromHeader"/> must be
        /// <c>true</c> for this property to be used.
        /// </summary>
        public string DomainIdHeaderName
        {
            get => _domainIdHeaderName;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException($"The domain ID header name cannot be null or empty.", nameof(DomainIdHeaderName));
                }

                _domainIdHeaderName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the query string arg that stores the domain ID. <see cref="TryGetDomainIdFromQueryString"/> must be
        /// <c>true</c> for this property to be used.
        /// </summary>
        public string DomainIdQueryStringName
        {
            get => _domainIdQueryStringName;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException($"The domain ID query string name cannot be null or empty.", nameof(DomainIdQueryStringName));
                }

                _domainIdQueryStringName = value;
            }
        }

        /// <summary>
        /// Gets or sets an instance of <see cref="ConfigurationDomainEvents"/>.
        /// </summary>
        public ConfigurationDomainEvents Events { get; set; } = new ConfigurationDomainEvents();

        /// <summary>
        /// Gets or sets a delegate used to configure the options for the domain cookie.
        /// The default implementation is to set the <see cref="CookieOptions.HttpOnly"/> property
        /// to <c>true</c>, <see cref="CookieOptions.SameSite"/> to <see cref="SameSiteMode.Lax"/>,
        /// and the <see cref="CookieOptions.Secure"/> to the <see cref="HttpRequest.IsHttps"/> value of
        /// <see cref="HttpContext"/>. See <see href="//learn.microsoft.com/aspnet/core/security/samesite"/> for
        /// more information on the <see cref="SameSiteMode"/> property.
        /// </summary>
        public Action<HttpContext, CookieOptions> ConfigureDomainCookieOptions { get; set; }
            = (context, options) =>
            {
                // HttpOnly keeps the cookie away from script. Lax sends it on top-level
                // navigations but not on most cross-site subrequests.
                options.HttpOnly = true;
                options.SameSite = SameSiteMode.Lax;
                // Secure follows the request scheme, so a cookie set over plain HTTP is not marked
                // secure.
                options.Secure = context.Request.IsHttps;
            };

        /// <summary>
        /// Gets or sets a collection of claim types that identify the domain ID.
        /// </summary>
        public IList<string> DomainIdClaimTypes { get; } = new List<string> { "http://schemas.zaltaria.net/2013/03/identity/claims/domainid" };

        /// <summary>
        /// Gets or sets a collection of claim types that identify the domain ID within a JWT.
        /// </summary>
        public IList<string> DomainIdJwtClaimTypes { get; } = new List<string> { "domain_id", "http://schemas.zaltaria.net/2013/03/identity/claims/domainid" };

        /// <summary>
        /// Gets or sets a value determining whether the authorization process
        /// should fail if <see cref="ConfigurationDomainMiddleware"/> was unable to resolve
        /// a domain ID for the current request.
        /// </summary>
        public bool RequiresDomain { get; set; } = true;

        /// <summary>
        /// Gets or sets a value determining whether <see cref="ConfigurationDomainMiddleware"/>
        /// should set the <see cref="DomainIdCookieName"/> cookie.
        /// </summary>
        public bool SetDomainCookie { get; set; } = true;

        /// <summary>
        /// Gets or sets a value determining whether <see cref="ConfigurationDomainMiddleware"/>
        /// should attempt to find the user domain by checking the request claims.
        /// </summary>
        public bool TryGetDomainIdFromClaims { get; set; } = true;

        /// <summary>
        /// Gets or sets a value determining whether <see cref="ConfigurationDomainMiddleware"/>
        /// should attempt to find the user domain from the cookie.
        /// </summary>
        public bool TryGetDomainIdFromCookie { get; set; } = true;

        /// <summary>
        /// Gets or sets a value determining whether <see cref="ConfigurationDomainMiddleware"/>
        /// should attempt to find the user domain from the specified <see cref="IConfigurationDomainProvider"/>.
        /// If this is true, then all other options related to getting the domain ID from
        /// elsewhere are ignored if the user domain is successfully retrieved from the provider.
        /// If that's not the case, the user domain will be attempted to be retrieved from the
        /// other places specified.
        /// </summary>
        public bool TryGetDomainIdFromDomainIdProvider { get; set; } = true;

        /// <summary>
        /// Gets or sets a value determining whether <see cref="ConfigurationDomainMiddleware"/>
        /// should attempt to find the user domain from the request headers.
        /// </summary>
        public bool TryGetDomainIdFromHeader { get; set; } = true;

        /// <summary>
        /// Gets or sets a value determining whether <see cref="ConfigurationDomainMiddleware"/>
        /// should attempt to find the user domain from the request JWT.
        /// </summary>
        public bool TryGetDomainIdFromJwt { get; set; } = true;

        /// <summary>
        /// Gets or sets a value determining whether <see cref="ConfigurationDomainMiddleware"/>
        /// should attempt to find the user domain from the query string.
        /// </summary>
        public bool TryGetDomainIdFromQueryString { get; set; } = true;

        /// <summary>
        /// Gets or sets a value determining whether <see cref="ConfigurationDomainMiddleware"/>
        /// should attempt to find the user domain from the hostname of the request.
        /// </summary>
        public bool TryGetDomainIdFromHostName { get; set; } = true;
    }
}
