/*
 * Optionally supplies a local meta service Uri from the MetaServiceLocal configuration entry, a
 * string, or a Uri. A null configuration or blank entry leaves Get returning null, but the string
 * and Uri constructors throw when no Uri results.
 */
using System;
using Microsoft.Extensions.Configuration;

namespace Velletec.MetaService.Client.Providers;

internal class MetaServiceLocalUriProvider : IMetaServiceLocalUriProvider
{
    private readonly Uri? _uri;

    public MetaServiceLocalUriProvider(IConfiguration configuration)
    {
        _uri = GetMetaServiceLocalUri(configuration);
    }

    public MetaServiceLocalUriProvider(string uriString)
        : this(GetMetaServiceLocalUri(uriString))
    { }

    public MetaServiceLocalUriProvider(Uri uri)
    {
        _uri = uri ?? throw new ArgumentNullException(nameof(uri));
    }

    public Uri? Get() => _uri;

    private static Uri? GetMetaServiceLocalUri(IConfiguration configuration)
    {
        if (configuration == null)
        {
            return null;
        }

        string? uriString = configuration["MetaServiceLocal"];

        return GetMetaServiceLocalUri(uriString);
    }

    private static Uri? GetMetaServiceLocalUri(string? uriString)
    {
        // ReSharper disable once InvertIf
        if (string.IsNullOrWhiteSpace(uriString))
        {
            return null;
        }

        if (uriString.StartsWith("file://~/", StringComparison.OrdinalIgnoreCase))
        {
            uriString = uriString["file://~/".Length..];
            return new Uri(new Uri(AppContext.BaseDirectory), uriString);
        }

        return new Uri(uriString);
    }
}
