/*
 * Supplies the meta service base Uri, normalized so an HTTP or HTTPS Uri has a path ending with a
 * slash. The configuration constructor defers reading MetaServiceUri and MetaServiceBasePath until
 * the first Get, while the Uri and string constructors normalize at once. Lazy caches the result,
 * and with its default thread-safety mode a configuration error is cached too and rethrown on
 * every Get.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace Velletec.MetaService.Client.Providers;

public class MetaServiceUriProvider : IMetaServiceUriProvider
{
    private const string LegacyBasePath = "PRIVITIA.Welfare.Common.MetaService/";
    private const string MetaServiceBasePathPlaceHolder = "[METASERVICE_BASEPATH]";

    private readonly Lazy<Uri> _uri;

    public MetaServiceUriProvider(IConfiguration configuration)
    {
        _uri = new Lazy<Uri>(() => MetaServiceUriFromConfig(configuration));
    }

    public MetaServiceUriProvider(string uriString, string? basePath = null)
        : this(new Uri(uriString), basePath)
    { }

    public MetaServiceUriProvider(Uri uri, string? basePath = null)
    {
        if (uri == null)
        {
            throw new ArgumentNullException(nameof(uri));
        }

        _uri = new Lazy<Uri>(AppendBasePath(uri, basePath));
    }

    public Uri Get() => _uri.Value;

    private static Uri MetaServiceUriFromConfig(IConfiguration configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        string? metaServiceUriString = configuration["MetaServiceUri"];
        if (string.IsNullOrEmpty(metaServiceUriString))
        {
            throw new ArgumentException(
                "The configuration key 'MetaServiceUri' must have a value in the configuration.",
                nameof(configuration));
        }

        // An unreplaced placeholder value is rejected with its own message instead of being parsed
        // as a Uri.
        if (string.Equals(metaServiceUriString, "[METASERVICE_URI]", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException(
                $"You must replace the configuration value '[METASERVICE_URI]' with the real meta service URI.",
                nameof(configuration));
        }

        return AppendBasePath(new Uri(metaServiceUriString), configuration["MetaServiceBasePath"]);
    }

    private static Uri AppendBasePath(Uri uri, string? basePath = null)
    {
        if (uri == null)
        {
            throw new ArgumentNullException(nameof(uri));
        }

        // Other schemes, such as file, are returned unchanged, with no base path or trailing slash
        // added.
        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
        {
            return uri;
        }

        var uriBuilder = new UriBuilder(uri);

        if (uri.Segments.Length < 2)
        {
            uriBuilder.Path = string.IsNullOrEmpty(basePath) ? LegacyBasePath : basePath;
        }

        // A placeholder anywhere in the path is replaced by the default base path constant.
        if (uriBuilder.Path.Contains(MetaServiceBasePathPlaceHolder))
        {
            uriBuilder.Path = uriBuilder.Path.Replace(MetaServiceBasePathPlaceHolder, LegacyBasePath);
        }

        // The trailing slash makes relative references resolved against this Uri append to the
        // path, since resolution drops a last segment without a slash: /api plus items gives
        // /items, but /api/ gives /api/items.
        if (!uriBuilder.Path.EndsWith('/'))
        {
            uriBuilder.Path += "/";
        }

        return uriBuilder.Uri;
    }
}
