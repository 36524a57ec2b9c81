/*
 * Starts a result builder seeded from an existing key result, so another result can be built from
 * it with some fields changed.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Extensions;

internal static class ModifiedConfigurationKeyResultExtensions
{
    public static ModifiedConfigurationKeyResult.Builder BuildUpon(
        this IModifiedConfigurationKeyResult result)
        => new ModifiedConfigurationKeyResult.Builder(result);
}
