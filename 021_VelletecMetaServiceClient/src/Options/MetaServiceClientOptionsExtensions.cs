/*
 * Fluent setters for MetaServiceClientOptions: each method throws ArgumentNullException for null
 * options, changes one setting, and returns the same options object so calls chain. String and
 * value overloads wrap the argument in a built-in provider, while provider overloads store the
 * given provider as is. Generic overloads return the caller's derived options type, so chaining
 * keeps that type.
 */
using System;
using System.Globalization;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Providers;

namespace Velletec.MetaService.Client.Options;

public static class MetaServiceClientOptionsExtensions
{
    /// <summary>
    /// The ApplicationKeyProvider constructor rejects a null or empty key with ArgumentException,
    /// so a bad key fails here rather than when the key is first read.
    /// </summary>
    public static MetaServiceClientOptions ApplicationKey(this MetaServiceClientOptions options, string applicationKey)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.ApplicationKeyProvider = new ApplicationKeyProvider(applicationKey);
        return options;
    }

    /// <summary>
    /// A null provider leaves the property null, which PostConfigureMetaServiceClientOptions fills
    /// with its default provider when it runs.
    /// </summary>
    public static TOptions ApplicationKey<TOptions>(this TOptions options, IApplicationKeyProvider provider)
        where TOptions : MetaServiceClientOptions
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.ApplicationKeyProvider = provider;
        return options;
    }

    public static MetaServiceClientOptions CacheResetInterval(
        this MetaServiceClientOptions options,
        TimeSpan interval)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // Setting an interval also turns caching on, so calling this after RemoveCache enables the
        // cache again.
        options.Cache.Enabled = true;
        options.Cache.ResetInterval = interval;
        return options;
    }

    public static TOptions RemoveCache<TOptions>(this TOptions options)
        where TOptions : MetaServiceClientOptions
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // Only the flag changes; any ResetInterval set earlier is kept.
        options.Cache.Enabled = false;
        return options;
    }

    /// <summary>
    /// CultureProvider throws ArgumentNullException for a null culture; the fixed culture is then
    /// returned for every domain.
    /// </summary>
    public static MetaServiceClientOptions Culture(this MetaServiceClientOptions options, CultureInfo culture)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.CultureProvider = new CultureProvider(culture);
        return options;
    }

    public static TOptions Culture<TOptions>(this TOptions options, ICultureProvider provider)
        where TOptions : MetaServiceClientOptions
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.CultureProvider = provider;
        return options;
    }

    /// <summary>
    /// The id is wrapped in a ConfigurationDomain, so the provider's TryGet always succeeds with
    /// that one domain.
    /// </summary>
    public static MetaServiceClientOptions Domain(this MetaServiceClientOptions options, string domainId)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.DomainProvider = new ConfigurationDomainProvider(domainId);
        return options;
    }

    /// <summary>
    /// ConfigurationDomainProvider throws ArgumentNullException when the domain is null.
    /// </summary>
    public static TOptions Domain<TOptions>(this TOptions options, IConfigurationDomain domain)
        where TOptions : MetaServiceClientOptions
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.DomainProvider = new ConfigurationDomainProvider(domain);
        return options;
    }

    public static TOptions Domain<TOptions>(this TOptions options, IConfigurationDomainProvider provider)
        where TOptions : MetaServiceClientOptions
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.DomainProvider = provider;
        return options;
    }

    public static MetaServiceClientOptions MemorySourceDomains(
        this MetaServiceClientOptions options,
        params string[] domainIds)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // Replaces rather than appends: the list is cleared first, so calling with no ids or a
        // null array leaves it empty, and duplicate ids are kept as given.
        options.MemorySource.DomainIds.Clear();

        foreach (string domainId in domainIds ?? [])
        {
            options.MemorySource.DomainIds.Add(domainId);
        }

        return options;
    }

    public static MetaServiceClientOptions MetaServiceLocalUri(this MetaServiceClientOptions options, string uriString)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.MetaServiceLocalUriProvider = new MetaServiceLocalUriProvider(uriString);
        return options;
    }

    public static TOptions MetaServiceLocalUri<TOptions>(this TOptions options, Uri uri)
        where TOptions : MetaServiceClientOptions
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.MetaServiceLocalUriProvider = new MetaServiceLocalUriProvider(uri);
        return options;
    }

    public static TOptions MetaServiceLocalUri<TOptions>(this TOptions options, IMetaServiceLocalUriProvider provider)
        where TOptions : MetaServiceClientOptions
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.MetaServiceLocalUriProvider = provider;
        return options;
    }

    /// <summary>
    /// The string is parsed and the base path applied right away, so an invalid string throws here;
    /// basePath is used only when the Uri has no path beyond the root.
    /// </summary>
    public static MetaServiceClientOptions MetaServiceUri(
        this MetaServiceClientOptions options,
        string uriString,
        string? basePath = null)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.MetaServiceUriProvider = new MetaServiceUriProvider(uriString, basePath);
        return options;
    }

    /// <summary>
    /// Unlike the configuration-based default, the base path is applied at construction, so errors
    /// surface in this call and not on the first Get.
    /// </summary>
    public static TOptions MetaServiceUri<TOptions>(this TOptions options, Uri uri, string? basePath = null)
        where TOptions : MetaServiceClientOptions
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.MetaServiceUriProvider = new MetaServiceUriProvider(uri, basePath);
        return options;
    }

    public static TOptions MetaServiceUri<TOptions>(this TOptions options, IMetaServiceUriProvider provider)
        where TOptions : MetaServiceClientOptions
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.MetaServiceUriProvider = provider;
        return options;
    }

    /// <summary>
    /// Once PostConfigureMetaServiceClientOptions builds the defaults, enabling unit testing makes
    /// the default application key the entry assembly's name and the default culture the current
    /// thread culture; the default sources equal the UnitTestingOptions defaults.
    /// </summary>
    public static MetaServiceClientOptions UseInUnitTesting(
        this MetaServiceClientOptions options,
        ConfigurationSource primarySource = ConfigurationSource.Developer,
        ConfigurationSource secondarySource = ConfigurationSource.Empty)
    {
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        options.UnitTesting.Enabled = true;
        options.UnitTesting.PrimarySource = primarySource;
        options.UnitTesting.SecondarySource = secondarySource;
        return options;
    }
}
