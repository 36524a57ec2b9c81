/*
 * Resolves an artifact string into an identity token by POSTing it to an identity provider's REST
 * endpoint and parsing the line-based key=value reply. Each call builds a named HttpClient whose
 * base address comes from the URI provider, and adds a domain query parameter when the domain
 * provider supplies one. A 404 becomes InvalidArtifactException, with the message taken from the
 * body when it can be parsed; other failures throw from EnsureSuccessStatusCode.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Velletec.MetaService.Client.Abstractions;
using Velletec.Security.Authentication.Artifact.Client.Providers;

namespace Velletec.Security.Authentication.Artifact.Client;

using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System;
using System.Web;

/// <summary>
/// Default implementation of <see cref="IArtifactResolver"/>.
/// </summary>
public class DefaultArtifactResolver : IArtifactResolver
{
    private readonly IHttpClientFactory _clientFactory;
    private readonly IConfigurationDomainIdProvider _domainIdProvider;
    private readonly IIdentityProviderUriProvider _identityProviderUriProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="DefaultArtifactResolver"/> class.
    /// </summary>
    /// <param name="clientFactory">The client factory.</param>
    /// <param name="identityProviderUri">The identity provider URI.</param>
    /// <param name="domainIdProvider">The domain id provider.</param>
    public DefaultArtifactResolver(
        IHttpClientFactory clientFactory,
        Uri identityProviderUri,
        IConfigurationDomainIdProvider? domainIdProvider = null)
        : this(
            clientFactory,
            new IdentityProviderUriProvider(identityProviderUri),
            domainIdProvider)
    { }
    /// <summary>
    /// Initializes a new instance of the <see cref="DefaultArtifactResolver"/> class.
    /// </summary>
    /// <param name="clientFactory">The client factory.</param>
    /// <param name="identityProviderUriProvider">The identity provider URI provider.</param>
    /// <param name="domainIdProvider">The domain id provider.</param>
    public DefaultArtifactResolver(
        IHttpClientFactory clientFactory,
        IIdentityProviderUriProvider identityProviderUriProvider,
        IConfigurationDomainIdProvider? domainIdProvider = null)
    {
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _identityProviderUriProvider = identityProviderUriProvider
            ?? throw new ArgumentNullException(nameof(identityProviderUriProvider));
        // With no domain provider given, the null-object instance is used, so TryGetDomainId never
        // needs a null check.
        _domainIdProvider = domainIdProvider ?? NullConfigurationDomainIdProvider.Instance;
    }

    /// <inheritdoc />
    public virtual async Task<IIdentityToken> ResolveAsync(string artifact)
    {
        if (string.IsNullOrEmpty(artifact))
            throw new ArgumentException("Artifact cannot be null or empty.", nameof(artifact));

        var client = await GetClientAsync();
        var domainIdResult = TryGetDomainId(out var domainId);
        // EscapeDataString keeps characters such as '/' or '?' inside one path segment, so "a/b"
        // is sent as "a%2Fb". The domain is form-encoded separately, which turns spaces into '+'.
        var escapedArtifact = Uri.EscapeDataString(artifact);
        // The relative path has no leading slash, so standard URI resolution appends it after the
        // last '/' of BaseAddress. A base without a trailing slash loses its last segment.
        var requestUri = new Uri($"REST/V1/IdentityProvider.aspx/ResolveArtifact/{escapedArtifact}{(domainIdResult ? $"?domain={HttpUtility.UrlEncode(domainId)}" : string.Empty)}", UriKind.Relative);
        var response = await client.PostAsync(requestUri, null);

        // A 404 is treated as a rejected artifact rather than a transport error and is handled
        // before EnsureSuccessStatusCode.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            var content = await response.Content.ReadAsStringAsync();
            // The body must start with "Status=" and digits. Singleline lets the lazy gap cross
            // lines, and group 3 takes the text after "Message=" up to its last non-newline
            // character, so "Status=404\r\nMessage=Expired\r\n" yields "Expired". Without a
            // Message part, group 3 is empty.
            var match = Regex.Match(
                content,
                @"^Status=(\d+).*?(Message=(.*[^\r\n])|$)",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (match.Success)
                throw new InvalidArtifactException(match.Groups[3].Value, artifact, domainId);
            throw new InvalidArtifactException(artifact, domainId);
        }

        response.EnsureSuccessStatusCode();

        return Deserialize(await response.Content.ReadAsStreamAsync());
    }

    private async Task<HttpClient> GetClientAsync()
    {
        // Each resolve gets a fresh client from the factory and sets its BaseAddress before the
        // first request, as HttpClient requires.
        var result = _clientFactory.CreateClient("Velletec.Security.Authentication.Artifact.Client");
        result.BaseAddress = await _identityProviderUriProvider.GetAsync();
        return result;
    }

    private static IIdentityToken Deserialize(Stream stream)
    {
        string? identityKey = null;
        var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var roles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        using (var reader = new StreamReader(stream))
            while (reader.ReadLine() is { } line)
            {
                // The lazy key splits at the first '=', so "Property_Name=a=b" gives key
                // "Property_Name" and value "a=b". Lines with no '=' are skipped.
                var keyValueMatch = Regex.Match(line, "(.*?)=(.*)");
                if (!keyValueMatch.Success)
                    continue;

                var key = keyValueMatch.Groups[1].Value;
                var value = keyValueMatch.Groups[2].Value;

                if (EqualsIgnoreCase(key, "IdentityKey"))
                {
                    identityKey = value;
                    // for Welfare
                    properties["Common.Welfare.IdentityKey"] = value;
                }
                else if (key.StartsWith("Property_"))
                {
                    properties[key.Substring("Property_".Length)] = value;
                }
                else if (key.StartsWith("Role_"))
                {
                    roles[key.Substring("Role_".Length)] = value;
                }
            }
        // Only role values are passed on; role names serve just to remove duplicates. identityKey
        // stays null if no IdentityKey line appeared.
        return new IdentityToken(identityKey, properties, roles.Values);
    }

    private static bool EqualsIgnoreCase(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private bool TryGetDomainId(out string? domainId) => _domainIdProvider.TryGet(out domainId);
}
