using Microsoft.Extensions.Options;
using System.Net.Http.Headers;
using Velletec.Http.MessageHandlers;

namespace Velletec.Http.MessageHandlers;

/// <summary>
/// Adds the user agent to requests.
/// </summary>
public class UserAgentHandler : DelegatingHandler
{
    private readonly UserAgentHandlerOptions _options;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="options">The options.</param>
    public UserAgentHandler(IOptions<UserAgentHandlerOptions> options)
    {
        if (options?.Value == null)
        {
            throw new ArgumentNullException(nameof(options));
        }
        if (options.Value.UserAgentRetriever == null)
        {
            throw new ArgumentNullException(nameof(options.Value.UserAgentRetriever));
        }
        _options = options.Value;
    }

    /// <summary>
    /// Adds the user agent to the request.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The response.</returns>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // With OverrideCurrent false, any user agent already on the request is left as is, however
        // many products it lists.
        if (_options.OverrideCurrent || !request.Headers.UserAgent.Any())
        {
            // Clearing first keeps a single product entry instead of adding to the existing list.
            request.Headers.UserAgent.Clear();

            var userAgent = _options.UserAgentRetriever!.Invoke();
            // ProductInfoHeaderValue.Parse reads the string as a single product, such as name or
            // name/version, so other values throw here.
            request.Headers.UserAgent.Add(ProductInfoHeaderValue.Parse(userAgent));
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
