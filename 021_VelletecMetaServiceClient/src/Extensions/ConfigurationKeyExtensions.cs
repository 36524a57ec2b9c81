/*
 * Decides whether a configuration key names a list entry by finding an "n" segment inside or at
 * the end of its dotted key.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Extensions;

internal static class ConfigurationKeyExtensions
{
    public static bool IsPartOfList(this IConfigurationKey configurationKey)
    {
        // A null key object or null Key becomes empty, so the answer is false rather than an
        // exception; "a.n.b" and "a.n" match, "a.name" does not.
        string key = configurationKey?.Key ?? string.Empty;
        return key.Contains(".n.") || key.EndsWith(".n");
    }
}
