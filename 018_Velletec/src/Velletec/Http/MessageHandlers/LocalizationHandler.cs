/*
 * Adds the culture and UI culture names to two request headers, then forwards the request. The
 * culture pair comes from the options' retriever on each send, so it is read at send time rather
 * than when the handler is built. Each header keeps a non-empty existing value unless
 * OverrideCurrent is set.
 */
using System.Net.Http.Headers;
using Microsoft.Extensions.Options;
using System.Globalization;
using Velletec.Http.MessageHandlers;

namespace Velletec.Http.MessageHandlers;

/// <summary>
/// Adds the current culture to requests.
/// </summary>
public class LocalizationHandler : DelegatingHandler
{
    private readonly LocalizationHandlerOptions _options;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="options">The options.</param>
    public LocalizationHandler(IOptions<LocalizationHandlerOptions> options)
    {
        if (options?.Value == null)
        {
            throw new ArgumentNullException(nameof(options));
        }
        // Checked once here so SendAsync can call the retriever without a null check.
        if (options.Value.CurrentCultureRetriever == null)
        {
            throw new ArgumentNullException(nameof(options.Value.CurrentCultureRetriever));
        }
        _options = options.Value;
    }

    /// <summary>
    /// Adds the current culture to the request.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The response.</returns>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var currentCulture = _options.CurrentCultureRetriever!.Invoke();

        SetCultureHeader(request.Headers, _options.CultureHeaderName, currentCulture.Culture);
        SetCultureHeader(request.Headers, _options.UiCultureHeaderName, currentCulture.UiCulture);

        return await base.SendAsync(request, cancellationToken);
    }

    private void SetCultureHeader(HttpHeaders headers, string headerName, CultureInfo cultureInfo)
    {
        headers.TryGetValues(headerName, out var values);
        // A missing header leaves values null, so the name is null and treated as empty.
        var currentCultureName = values?.FirstOrDefault();

        if (_options.OverrideCurrent || string.IsNullOrEmpty(currentCultureName))
        {
            // Removing first keeps one value per header; for example a French (France) culture
            // writes "fr-FR".
            headers.Remove(headerName);
            headers.Add(headerName, cultureInfo.Name);
        }
    }
}
