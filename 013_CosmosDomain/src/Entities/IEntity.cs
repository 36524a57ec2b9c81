namespace Cosmos.Domain.Entities;

/// <summary>
/// Represents an entity type, whatever its ID type.
/// </summary>
public interface IEntity
{
}

/// <summary>
/// Represents an entity type.
/// </summary>
public interface IEntity<out TKey> : IEntity
{
    /// <summary>
    /// Gets the ID.
    /// </summary>
    TKey Id { get; }

    /// <summary>
    /// Gets a value indicating whether the entity is transient.
    /// </summary>
    bool IsTransient { get; }
}
