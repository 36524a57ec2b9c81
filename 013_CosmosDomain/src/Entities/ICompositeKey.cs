namespace Cosmos.Domain.Entities;

/// <summary>
/// Represents a composite of multiple fields, acting like a primary key.
/// </summary>
public interface ICompositeKey
{
    /// <summary>
    /// Gets an array of key values.
    /// </summary>
    object[] KeyValues { get; }
}
