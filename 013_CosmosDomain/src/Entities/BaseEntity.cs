/*
 * Provides the common base for entities. The non-generic class offers static argument guards that
 * compare a value with a limit through IComparable<T>, or test a string for null, empty or
 * whitespace, and throw ArgumentOutOfRangeException or ArgumentException naming the parameter. The
 * generic subclass adds a read-only Id set once in the constructor. It reports the entity as
 * transient while that Id equals default(TKey).
 */
using System;
using System.Collections.Generic;

namespace Cosmos.Domain.Entities;

/// <summary>
/// Represents the base for all entity types.
/// </summary>
public class BaseEntity : IEntity
{
    /// <summary>
    /// Inclusive upper bound: with limit 10, a value of 10 passes and 11 throws.
    /// </summary>
    protected static void ThrowIfGreaterThan<T>(
        T limit, T value, string paramName) where T : IComparable<T>
    {
        if (value.CompareTo(limit) > 0)
        {
            throw new ArgumentOutOfRangeException(
                paramName, $"The {paramName} must be less than or equal to {limit}.");
        }
    }

    /// <summary>
    /// Exclusive upper bound: with limit 10, a value of 10 already throws.
    /// </summary>
    protected static void ThrowIfGreaterThanOrEqualTo<T>(
        T limit, T value, string paramName) where T : IComparable<T>
    {
        if (value.CompareTo(limit) >= 0)
        {
            throw new ArgumentOutOfRangeException(
                paramName, $"The {paramName} must be less than {limit}.");
        }
    }

    /// <summary>
    /// Inclusive lower bound: with limit 0, a value of 0 passes and -1 throws.
    /// </summary>
    protected static void ThrowIfLessThan<T>(
        T limit, T value, string paramName) where T : IComparable<T>
    {
        if (value.CompareTo(limit) < 0)
        {
            throw new ArgumentOutOfRangeException(
                paramName, $"The {paramName} must be greater than or equal to {limit}.");
        }
    }

    /// <summary>
    /// Exclusive lower bound, so a limit of 0 rejects 0 itself.
    /// </summary>
    protected static void ThrowIfLessThanOrEqualTo<T>(
        T limit, T value, string paramName) where T : IComparable<T>
    {
        if (value.CompareTo(limit) <= 0)
        {
            throw new ArgumentOutOfRangeException(
                paramName, $"The {paramName} must be greater than {limit}.");
        }
    }

    protected static void ThrowIfNullOrEmpty(string argument, string paramName)
    {
        if (string.IsNullOrEmpty(argument))
        {
            throw new ArgumentException("The " + paramName + " cannot be null or empty.", paramName);
        }
    }

    /// <summary>
    /// Stricter than ThrowIfNullOrEmpty: a string of only spaces or tabs also throws.
    /// </summary>
    protected static void ThrowIfNullOrWhiteSpace(string argument, string paramName)
    {
        if (string.IsNullOrWhiteSpace(argument))
        {
            throw new ArgumentException("The " + paramName + " cannot be null, empty or just whitespaces.", paramName);
        }
    }
}

/// <summary>
/// Represents the base entity with ID type.
/// </summary>
public class BaseEntity<TKey> : BaseEntity, IEntity<TKey>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BaseEntity{TKey}"/> class.
    /// </summary>
    /// <param name="id">The ID.</param>
    protected BaseEntity(TKey id)
    {
        // Passing default(TKey), such as 0 for an int key or null for a reference key, makes
        // IsTransient true.
        Id = id;
    }

    /// <summary>
    /// Gets the ID.
    /// </summary>
    public TKey Id { get; }

    /// <summary>
    /// Gets a value indicating whether the entity is transient.
    /// </summary>
    public bool IsTransient => EqualityComparer<TKey>.Default.Equals(Id, default);
}
