/*
 * Turns a modified configuration item into a result by seeding a result builder with the item,
 * then setting a status and a message. The succeeded and failed shortcuts fix the status, and
 * their message-less forms pass an empty string, while ToResult leaves the message null when none
 * is given.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Extensions;

internal static class ModifiedConfigurationItemExtensions
{
    public static IModifiedConfigurationItemResult ToFailedResult(
        this IModifiedConfigurationItem item)
        => item.ToFailedResult(message: string.Empty);

    public static IModifiedConfigurationItemResult ToFailedResult(
        this IModifiedConfigurationItem item,
        string message) =>
        item.ToResultBuilder()
            .Status(ModifiedConfigurationStatus.Failed)
            .Message(message)
            .Build();

    public static IModifiedConfigurationItemResult ToResult(
        this IModifiedConfigurationItem item,
        ModifiedConfigurationStatus status,
        string? message = default) =>
        item.ToResultBuilder()
            .Status(status)
            .Message(message)
            .Build();

    /// <summary>
    /// Every public method goes through this one builder factory, so a change to how results are
    /// seeded from the item applies to all of them.
    /// </summary>
    private static ModifiedConfigurationItemResult.Builder ToResultBuilder(
        this IModifiedConfigurationItem item)
        => new ModifiedConfigurationItemResult.Builder(item);

    public static IModifiedConfigurationItemResult ToSucceededResult(
        this IModifiedConfigurationItem item)
        => item.ToSucceededResult(message: string.Empty);

    public static IModifiedConfigurationItemResult ToSucceededResult(
        this IModifiedConfigurationItem item,
        string message) =>
        item.ToResultBuilder()
            .Status(ModifiedConfigurationStatus.Succeeded)
            .Message(message)
            .Build();
}
