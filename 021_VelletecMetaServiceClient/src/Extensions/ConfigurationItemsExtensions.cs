/*
 * Lets any sequence of string-keyed configuration items start a ConfigurationItems builder seeded
 * with those pairs, through one extension call.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Extensions;

internal static class ConfigurationItemsExtensions
{
    public static ConfigurationItems.Builder BuildUpon(
        this IEnumerable<KeyValuePair<string, IConfigurationItem>> items)
        => new ConfigurationItems.Builder(items);
}
