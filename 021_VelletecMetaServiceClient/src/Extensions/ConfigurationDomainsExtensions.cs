/*
 * Lets any sequence of string-keyed configuration domains start a ConfigurationDomains builder
 * seeded with those pairs, through one extension call.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Extensions;

internal static class ConfigurationDomainsExtensions
{
    public static ConfigurationDomains.Builder BuildUpon(this IEnumerable<KeyValuePair<string, IConfigurationDomain>> domains)
        => new ConfigurationDomains.Builder(domains);
}
