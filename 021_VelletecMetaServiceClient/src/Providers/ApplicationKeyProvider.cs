/*
 * Supplies a fixed application key, either given directly or read from the ApplicationKey
 * configuration entry when constructed. Both paths reject a missing key at construction, so Get
 * never returns null or empty.
 */
using System;
using Microsoft.Extensions.Configuration;

namespace Velletec.MetaService.Client.Providers;

internal class ApplicationKeyProvider : IApplicationKeyProvider
{
    private readonly string _applicationKey;

    public ApplicationKeyProvider(IConfiguration configuration)
        : this(GetApplicationKey(configuration))
    { }

    public ApplicationKeyProvider(string applicationKey)
    {
        if (string.IsNullOrEmpty(applicationKey))
        {
            throw new ArgumentException("The application key cannot be null or empty.", nameof(applicationKey));
        }
        _applicationKey = applicationKey;
    }

    public string Get() => _applicationKey;

    /// <summary>
    /// Runs inside constructor chaining, before the main constructor's own check, so a missing
    /// entry is reported against the configuration parameter with a message naming the
    /// ApplicationKey entry.
    /// </summary>
    private static string GetApplicationKey(IConfiguration configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        string applicationKey = configuration["ApplicationKey"];
        if (string.IsNullOrEmpty(applicationKey))
        {
            throw new ArgumentException(
                "The configuration key 'ApplicationKey' must have a value in the configuration.",
                nameof(configuration));
        }

        return applicationKey;
    }
}
