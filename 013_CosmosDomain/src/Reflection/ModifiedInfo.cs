namespace Cosmos.Domain.Reflection;

/// <summary>
/// Represents a filter on the time of last modification.
/// </summary>
/// <param name="ModifiedAfter">Only items modified after this time, or <c>null</c> for no lower bound.</param>
/// <param name="ModifiedBefore">Only items modified before this time, or <c>null</c> for no upper bound.</param>
public readonly record struct ModifiedInfo(DateTimeOffset? ModifiedAfter, DateTimeOffset? ModifiedBefore)
{
    /// <summary>
    /// Gets a filter with neither bound set.
    /// </summary>
    public static ModifiedInfo Empty { get; } = new(null, null);
}
