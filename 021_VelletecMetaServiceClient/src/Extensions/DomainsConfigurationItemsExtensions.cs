/*
 * Starts a DomainsConfigurationItems builder from string-keyed pairs, accepting either per-domain
 * item builders or finished item collections, so callers holding either form use the same
 * BuildUpon call.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Extensions;

internal static class DomainsConfigurationItemsExtensions
{
    public static DomainsConfigurationItems.Builder BuildUpon(this IEnumerable<KeyValuePair<string, ConfigurationItems.Builder>> domainsItems)
        => new DomainsConfigurationItems.Builder(domainsItems);

    public static DomainsConfigurationItems.Builder BuildUpon(this IEnumerable<KeyValuePair<string, IConfigurationItems>> domainsItems)
        => new DomainsConfigurationItems.Builder(domainsItems);
}
