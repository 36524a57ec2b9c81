namespace Velletec.Http.MessageHandlers;

/// <summary>
/// Turns a non-success response into an <see cref="HttpRequestException"/> that carries the
/// method, address, status and response body; success responses pass through.
/// </summary>
public class ApiFaultHandler : DelegatingHandler
{
    /// <summary>
    /// Sends the request and throws on a non-success status.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The response.</returns>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

        if (response.IsSuccessStatusCode)
        {
            return response;
        }

        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

        using (response)
        {
            throw new HttpRequestException(
                $"{request.Method} {request.RequestUri} failed with status {(int)response.StatusCode} ({response.StatusCode}): {body}",
                null,
                response.StatusCode);
        }
    }
}
