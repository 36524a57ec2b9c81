/*
 * Turns a modified configuration key into a result by seeding a result builder with the key, then
 * setting a status and a message. The succeeded and failed shortcuts fix the status, and their
 * message-less forms pass an empty string, while ToResult leaves the message null when none is
 * given.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Extensions;

internal static class ModifiedConfigurationKeyExtensions
{
    public static IModifiedConfigurationKeyResult ToFailedResult(
        this IModifiedConfigurationKey key) =>
        key.ToFailedResult(message: string.Empty);

    public static IModifiedConfigurationKeyResult ToFailedResult(
        this IModifiedConfigurationKey key,
        string message) =>
        key.ToResultBuilder()
            .Status(ModifiedConfigurationStatus.Failed)
            .Message(message)
            .Build();

    public static IModifiedConfigurationKeyResult ToResult(
        this IModifiedConfigurationKey key,
        ModifiedConfigurationStatus status,
        string? message = default) =>
        key.ToResultBuilder()
            .Status(status)
            .Message(message)
            .Build();

    /// <summary>
    /// Every public method goes through this one builder factory, so a change to how results are
    /// seeded from the key applies to all of them.
    /// </summary>
    private static ModifiedConfigurationKeyResult.Builder ToResultBuilder(
        this IModifiedConfigurationKey key)
        => new ModifiedConfigurationKeyResult.Builder(key);

    public static IModifiedConfigurationKeyResult ToSucceededResult(
        this IModifiedConfigurationKey key) =>
        key.ToSucceededResult(message: string.Empty);

    public static IModifiedConfigurationKeyResult ToSucceededResult(
        this IModifiedConfigurationKey key,
        string message) =>
        key.ToResultBuilder()
            .Status(ModifiedConfigurationStatus.Succeeded)
            .Message(message)
            .Build();
}
