/*
 * Intercepts requests and, when configuration flags say so, answers them with a maintenance or
 * relocation announcement instead of passing them on. After an optional exclusion check it
 * resolves a configuration domain, then checks four flags in a fixed order: domain maintenance,
 * system maintenance, domain relocation, system relocation. The first flag that is set wins, so
 * maintenance outranks relocation and a domain flag outranks its system counterpart. Title, text
 * and relocation target are read per domain and culture with built-in fallbacks, then handed to
 * the writer delegates from the options. With no flag set, the request goes to the next
 * middleware.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Options;
using Velletec.Deployment.Operational.Options;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.Deployment.Operational
{
    public class ServiceAnnouncementMiddleware
    {
        /// <summary>
        /// Fallbacks used when the configured title or text is missing, empty or whitespace.
        /// </summary>
        private const string
            DefaultUnderMaintenanceTitle = "Service is under maintenance",
            DefaultUnderMaintenanceText = "Service is under maintenance.";


        private const string
            DefaultIsRelocatedTitle = "Service is relocated",
            DefaultIsRelocatedText = "Service is relocated.";

        /// <summary>
        /// Each group pairs a feature flag with the title and text keys read once that flag is on.
        /// Domain keys are read for the resolved domain, and system keys under the "*" domain id.
        /// </summary>
        private const string
            DomainServiceUnderMaintenanceKey = "Common.Features.ServiceAnnouncement_ServiceUnderMaintenance",
            DomainServiceMaintenanceTitleKey = "Common.Web.ServiceAnnouncement.ServiceMaintenanceTitle",
            DomainServiceMaintenanceTextKey = "Common.Web.ServiceAnnouncement.ServiceMaintenanceText",
            SystemServiceUnderMaintenanceKey = "Common.Features.System_ServiceAnnouncement_ServiceUnderMaintenance",
            SystemServiceMaintenanceTitleKey = "Common.Web.ServiceAnnouncement.ServiceMaintenanceTitleSystem",
            SystemServiceMaintenanceTextKey = "Common.Web.ServiceAnnouncement.ServiceMaintenanceTextSystem";

        /// <summary>
        /// Same layout for relocation, plus a key holding the absolute URL whose scheme, host and
        /// port replace those of the request.
        /// </summary>
        private const string
            DomainServiceIsRelocatedKey = "Common.Features.ServiceAnnouncement_ServiceIsRelocated",
            DomainServiceRelocatedUrlKey = "Common.Web.ServiceAnnouncement.ServiceRelocatedDomain",
            DomainServiceRelocatedTitleKey = "Common.Web.ServiceAnnouncement.ServiceRelocatedTitle",
            DomainServiceRelocatedTextKey = "Common.Web.ServiceAnnouncement.ServiceRelocatedText",
            SystemServiceIsRelocatedKey = "Common.Features.System_ServiceAnnouncement_ServiceIsRelocated",
            SystemServiceRelocatedUrlKey = "Common.Web.ServiceAnnouncement.ServiceRelocatedSystem",
            SystemServiceRelocatedTitleKey = "Common.Web.ServiceAnnouncement.ServiceRelocatedTitleSystem",
            SystemServiceRelocatedTextKey = "Common.Web.ServiceAnnouncement.ServiceRelocatedTextSystem";

        private readonly IConfigurationManager _configurationManager;
        private readonly IConfigurationDomainProvider _domainProvider;
        private readonly RequestDelegate _next;
        private readonly ServiceAnnouncementOptions _options;

        /// <summary>
        /// Only next and the configuration manager are required. Without a domain provider, a
        /// system provider over the same manager is used; without options, the defaults apply.
        /// </summary>
        public ServiceAnnouncementMiddleware(RequestDelegate next, IConfigurationManager configurationManager,
            IConfigurationDomainProvider domainProvider = null, IOptions<ServiceAnnouncementOptions> options = null)
        {
            _next = next ?? throw new ArgumentNullException(nameof(next));
            _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            _domainProvider = domainProvider ?? new SystemConfigurationDomainProvider(_configurationManager);
            _options = options?.Value ?? new ServiceAnnouncementOptions();
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // A null predicate counts as not excluded. Excluded requests skip every configuration
            // lookup.
            if (_options.ExcludeFromServiceAnnouncement?.Invoke(context) ?? false)
            {
                await _next(context);
                return;
            }

            // Resolved once and reused for both the domain flags and the culture, even when only a
            // system flag ends up set.
            IConfigurationDomain domain = await GetDomainAsync(context);

            bool isEnabled = await IsEnabledAsync(DomainServiceUnderMaintenanceKey, domain);

            if (isEnabled)
            {
                // Culture is worked out only once a flag is on, so requests that pass through
                // never parse the uiculture query value.
                CultureInfo culture = GetCulture(context, domain);
                await WriteDomainUnderMaintenanceResponseAsync(context, culture, domain);
                return;
            }

            // Read under the "*" id, so one system flag covers every domain whose own maintenance
            // flag did not already answer.
            isEnabled = await IsEnabledAsync(SystemServiceUnderMaintenanceKey);

            if (isEnabled)
            {
                CultureInfo culture = GetCulture(context, domain);
                await WriteSystemUnderMaintenanceResponseAsync(context, culture);
                return;
            }

            isEnabled = await IsEnabledAsync(DomainServiceIsRelocatedKey, domain);

            if (isEnabled)
            {
                CultureInfo culture = GetCulture(context, domain);
                await WriteDomainIsRelocatedResponseAsync(context, culture, domain);
                return;
            }

            isEnabled = await IsEnabledAsync(SystemServiceIsRelocatedKey);

            if (isEnabled)
            {
                CultureInfo culture = GetCulture(context, domain);
                await WriteSystemIsRelocatedResponseAsync(context, culture);
                return;
            }

            await _next.Invoke(context);
        }

        private static CultureInfo GetCulture(HttpContext context, IConfigurationDomain domain)
        {
            // A non-empty uiculture query value takes precedence over the domain's default
            // culture, and the value goes straight to the CultureInfo constructor.
            var uiCulture = context.Request.Query["uiculture"];

            return !string.IsNullOrEmpty(uiCulture)
                ? new CultureInfo(uiCulture)
                : domain.DefaultCulture;
        }

        private async Task<IConfigurationDomain> GetDomainAsync(HttpContext context)
        {
            // Lookup order is the domain named by the domain query value, then the domain
            // provider, then the system domain. An unknown query id falls through to the next
            // source instead of failing.
            var domainIdFromRequest = context.Request.Query["domain"];

            if (!string.IsNullOrEmpty(domainIdFromRequest))
            {
                (bool success, IConfigurationDomain domain) = await _configurationManager.TryGetDomainAsync(domainIdFromRequest);

                if (success)
                {
                    return domain;
                }
            }

            if (_domainProvider.TryGet(out IConfigurationDomain? domainFromDomainProvider))
            {
                return domainFromDomainProvider;
            }

            return await _configurationManager.GetSystemDomainAsync();
        }

        private Task<string> GetRelocatedUrl(HttpContext context, CultureInfo culture, string configurationKey)
        {
            return GetRelocatedUrl(context, domainId: "*", culture, configurationKey);
        }

        private Task<string> GetRelocatedUrl(HttpContext context, IConfigurationDomain domain, CultureInfo culture,
            string configurationKey)
        {
            return GetRelocatedUrl(context, domain.DomainId, culture, configurationKey);
        }

        /// <summary>
        /// Keeps the request's path and query and swaps in the configured URL's scheme, host and
        /// port. For example, a request on port 8443 with path /app/page?x=1 and a configured https
        /// URL on another host with no port gives that host, port 443 (left out of the text as the
        /// https default) and /app/page?x=1. If the value is empty or not an absolute URL, the
        /// request's own URL is returned.
        /// </summary>
        private async Task<string> GetRelocatedUrl(HttpContext context, string domainId, CultureInfo culture, string configurationKey)
        {
            string? relocatedUrl = await GetStringAsync(domainId, culture, configurationKey);
            var requestUriBuilder = new UriBuilder(context.Request.GetEncodedUrl());

            if (Uri.TryCreate(relocatedUrl, UriKind.Absolute, out Uri? relocatedUri))
            {
                requestUriBuilder.Scheme = relocatedUri.Scheme;
                requestUriBuilder.Host = relocatedUri.Host;
                requestUriBuilder.Port = relocatedUri.Port;
            }

            return requestUriBuilder.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Will retrieve configuration for system domain
        /// </summary>
        private Task<string> GetStringAsync(CultureInfo culture, string configurationKey, string defaultValue = "")
        {
            return GetStringAsync("*", culture, configurationKey, defaultValue);
        }

        private Task<string> GetStringAsync(IConfigurationDomain domain, CultureInfo culture, string configurationKey, string defaultValue = "")
        {
            return GetStringAsync(domain.DomainId, culture, configurationKey, defaultValue);
        }

        /// <summary>
        /// The reader is fetched per domain and culture. The success flag is dropped, and a null,
        /// empty or whitespace value yields defaultValue, which is an empty string unless the
        /// caller passes one.
        /// </summary>
        private async Task<string> GetStringAsync(string domainId, CultureInfo culture, string configurationKey, string defaultValue = "")
        {
            ISimpleConfigurationReader reader = await _configurationManager.GetReaderAsync(domainId, culture);
            (_, string? value) = await reader.TryGetStringAsync(configurationKey);

            return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }

        private Task<bool> IsEnabledAsync(string configurationKey, IConfigurationDomain domain)
        {
            return IsEnabledAsync(configurationKey, domain.DomainId);
        }

        /// <summary>
        /// Flag readers take no culture, so a flag cannot differ by language. The success flag is
        /// dropped and the returned bool is used as it is.
        /// </summary>
        private async Task<bool> IsEnabledAsync(string configurationKey, string domainId = "*")
        {
            ISimpleConfigurationReader reader = await _configurationManager.GetReaderAsync(domainId);
            (_, bool isEnabled) = await reader.TryGetBoolAsync(configurationKey);

            return isEnabled;
        }

        /// <summary>
        /// Title and text come from the resolved domain and culture, with built-in fallbacks. The
        /// three lookups run one after another.
        /// </summary>
        private async Task WriteDomainIsRelocatedResponseAsync(HttpContext context, CultureInfo culture, IConfigurationDomain domain)
        {
            string title = await GetStringAsync(domain, culture, DomainServiceRelocatedTitleKey, DefaultIsRelocatedTitle);
            string text = await GetStringAsync(domain, culture, DomainServiceRelocatedTextKey, DefaultIsRelocatedText);
            string relocatedUrl = await GetRelocatedUrl(context, domain, culture, DomainServiceRelocatedUrlKey);

            var announcement = new ServiceIsRelocatedAnnouncement(title, text, relocatedUrl);

            // Whatever the writer produces is the whole response, because InvokeAsync returns
            // after this without calling the next middleware.
            await _options.IsRelocatedWriter(context, announcement);
        }

        private async Task WriteDomainUnderMaintenanceResponseAsync(HttpContext context, CultureInfo culture,
            IConfigurationDomain domain)
        {
            string title = await GetStringAsync(domain, culture, DomainServiceMaintenanceTitleKey, DefaultUnderMaintenanceTitle);
            string text = await GetStringAsync(domain, culture, DomainServiceMaintenanceTextKey, DefaultUnderMaintenanceText);
            var announcement = new ServiceUnderMaintenanceAnnouncement(title, text);

            await _options.UnderMaintenanceWriter(context, announcement);
        }

        /// <summary>
        /// The system variants read the same kinds of values under the "*" id. They still use the
        /// culture taken from the request or from the resolved domain.
        /// </summary>
        private async Task WriteSystemIsRelocatedResponseAsync(HttpContext context, CultureInfo culture)
        {
            string title = await GetStringAsync(culture, SystemServiceRelocatedTitleKey, DefaultIsRelocatedTitle);
            string text = await GetStringAsync(culture, SystemServiceRelocatedTextKey, DefaultIsRelocatedText);
            string relocatedUrl = await GetRelocatedUrl(context, culture, SystemServiceRelocatedUrlKey);

            var announcement = new ServiceIsRelocatedAnnouncement(title, text, relocatedUrl);

            await _options.IsRelocatedWriter(context, announcement);
        }

        private async Task WriteSystemUnderMaintenanceResponseAsync(HttpContext context, CultureInfo culture)
        {
            string title = await GetStringAsync(culture, SystemServiceMaintenanceTitleKey, DefaultUnderMaintenanceTitle);
            string text = await GetStringAsync(culture, SystemServiceMaintenanceTextKey, DefaultUnderMaintenanceText);
            var announcement = new ServiceUnderMaintenanceAnnouncement(title, text);

            await _options.UnderMaintenanceWriter(context, announcement);
        }
    }
}
