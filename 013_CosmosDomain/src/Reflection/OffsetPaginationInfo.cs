namespace Cosmos.Domain.Reflection;

/// <summary>
/// Represents an offset based pagination: how many items to skip and how many to take.
/// </summary>
/// <param name="Offset">The number of items to skip, or <c>null</c> for the default.</param>
/// <param name="Limit">The maximum number of items to take, or <c>null</c> for the default.</param>
public readonly record struct OffsetPaginationInfo(int? Offset, int? Limit)
{
    /// <summary>
    /// Gets a pagination with neither offset nor limit set.
    /// </summary>
    public static OffsetPaginationInfo Empty { get; } = new(null, null);
}
