/*
 * Stamps each outgoing HTTP request with a configuration domain ID from the options' provider,
 * writing it to a header, the query string or both, then passes the request down the handler
 * pipeline. The provider is asked on every send, so the ID reflects the moment of sending. When it
 * yields no ID the request goes on unchanged. An existing value is replaced only when
 * OverrideCurrent is set or that value is empty.
 */
using System.Net.Http.Headers;
using Microsoft.Extensions.Options;
using Velletec.MetaService.Client.Abstractions;
using System.Web;
using Velletec.Http.MessageHandlers;

namespace Velletec.Http.MessageHandlers;

/// <summary>
/// Adds the current configuration domain ID to requests.
/// </summary>
public class ConfigurationDomainHandler : DelegatingHandler
{
    private readonly ConfigurationDomainHandlerOptions _options;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="options">The options.</param>
    public ConfigurationDomainHandler(IOptions<ConfigurationDomainHandlerOptions>? options = null)
    {
        // The options and a domain ID provider are both required here, which lets SendAsync use
        // the provider without a null check.
        if (options?.Value == null)
        {
            throw new ArgumentNullException(nameof(options));
        }
        if (options.Value.DomainIdProvider == null)
        {
            throw new ArgumentNullException(nameof(options.Value.DomainIdProvider));
        }

        _options = options.Value;
    }

    /// <summary>
    /// Adds the configuration domain ID to the request.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The response.</returns>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (!_options.DomainIdProvider!.TryGet(out var domainId))
        {
            return await base.SendAsync(request, cancellationToken);
        }

        if (_options.AddToHeader)
        {
            string domainIdHeaderName = _options.DomainIdHeaderName;

            // When the header is absent the out value stays null, so currentDomainId is null and
            // counts as empty; only the first value is compared.
            request.Headers.TryGetValues(domainIdHeaderName, out var currentDomainIds);
            var currentDomainId = currentDomainIds?.FirstOrDefault();

            if (_options.OverrideCurrent || string.IsNullOrEmpty(currentDomainId))
            {
                // Removing before adding leaves exactly one value, since Add alone would append a
                // second.
                request.Headers.Remove(domainIdHeaderName);
                request.Headers.Add(domainIdHeaderName, domainId);
            }
        }

        if (_options.AddToQueryString && request.RequestUri != null)
        {
            var domainIdQueryStringName = _options.DomainIdQueryStringName;

            var uriBuilder = new UriBuilder(request.RequestUri);
            // Example: with query "domain=a&x=1" and OverrideCurrent false, "a" is kept; with it
            // true, "domain" gets the new ID and "x=1" stays.
            var queryString = HttpUtility.ParseQueryString(uriBuilder.Query);
            var currentDomainId = queryString[domainIdQueryStringName];

            if (_options.OverrideCurrent || string.IsNullOrEmpty(currentDomainId))
            {
                queryString[domainIdQueryStringName] = domainId;
                uriBuilder.Query = queryString.ToString() ?? string.Empty;
                request.RequestUri = uriBuilder.Uri;
            }
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
