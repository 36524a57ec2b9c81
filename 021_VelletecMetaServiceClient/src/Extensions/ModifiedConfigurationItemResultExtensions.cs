/*
 * Starts a result builder seeded from an existing item result, so another result can be built from
 * it with some fields changed.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Extensions;

internal static class ModifiedConfigurationItemResultExtensions
{
    public static ModifiedConfigurationItemResult.Builder BuildUpon(
        this IModifiedConfigurationItemResult result)
        => new ModifiedConfigurationItemResult.Builder(result);
}
