using System;
using System.Collections.Generic;

namespace Velletec.MetaService.Client.Abstractions;

/// <summary>
/// Represents the identifier of a domain i.e. a collection of the <see cref="Meta"/>.
/// </summary>
/// <remarks>
/// Domain identifiers are case insensitive.
/// The identifier <see cref="System"/> is a system-defined identifier which represents the system domain.
/// The identifier <see cref="Empty"/> represents the empty domain identifier.
/// </remarks>
public readonly struct DomainId : IEquatable<DomainId>
{
    // Public constants

    /// <summary>
    /// The domain identifier comparison (<see cref="StringComparison.OrdinalIgnoreCase"/>).
    /// </summary>
    public const StringComparison IdComparison = StringComparison.OrdinalIgnoreCase;
    /// <summary>
    /// The system domain identifier (*).
    /// </summary>
    public const string SystemId = "*";
    // Public constructors

    /// <summary>
    /// Constructs a domain identifier having the specified identifier.
    /// </summary>
    /// <param name="id">The domain identifier.</param>
    public DomainId(string id)
    {
        // Stores null as given; Id maps null to an empty string, so default(DomainId), new
        // DomainId(null) and "" all equal Empty.
        _id = id;
    }
    // Public static fields

    /// <summary>
    /// Represents the empty domain identifier.
    /// </summary>
    public static readonly DomainId Empty = default(DomainId);
    /// <summary>
    /// Represents the system domain identifier.
    /// </summary>
    public static readonly DomainId System = new DomainId(SystemId);
    /// <summary>
    /// The identifier comparer.
    /// </summary>
    public static readonly IEqualityComparer<string> IdComparer = StringComparer.OrdinalIgnoreCase;
    // Public properties

    /// <summary>
    /// The identifier.
    /// </summary>
    public string Id => _id ?? string.Empty;
    /// <summary>
    /// Indicates that this is the empty identifier.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(Id);
    /// <summary>
    /// Indicates that this is the system identifier.
    /// </summary>
    public bool IsSystem => Id == SystemId;
    // Public methods

    /// <summary>
    /// Indicates that this domain identifier is equal to the specified domain identifier.
    /// </summary>
    /// <param name="other">The other domain identifier.</param>
    /// <returns>True if both identifiers are equal.</returns>
    public bool Equals(DomainId other)
    {
        // Compares Id rather than _id, so null and "" are equal, and the comparison ignores case
        // ("Sales" equals "SALES").
        return string.Equals(Id, other.Id, IdComparison);
    }
    // Public overriden methods

    /// <summary>
    /// Indicates that this domain identifier is equal to another domain identifier.
    /// </summary>
    /// <param name="obj">The other domain identifier.</param>
    /// <returns>True if both domain identifiers are equal.</returns>
    public override bool Equals(object obj)
    {
        // Only a boxed DomainId can match; a plain string argument returns false even if its text
        // equals Id.
        return obj is DomainId && Equals((DomainId)obj);
    }
    /// <summary>
    /// Calculates the hash code for this instance.
    /// </summary>
    /// <returns>The calculated hash code.</returns>
    public override int GetHashCode()
    {
        // Must use the same OrdinalIgnoreCase rules as Equals so that "abc" and "ABC" hash alike
        // and collide correctly in dictionaries and sets.
        return IdComparer.GetHashCode(Id);
    }
    /// <summary>
    /// Represents this domain identifier instance as a string.
    /// </summary>
    /// <returns>The domain identifier as a string.</returns>
    public override string ToString()
    {
        return Id;
    }
    // Public operators

    /// <summary>
    /// Converts a <see cref="DomainId"/> to a <see cref="string"/>.
    /// </summary>
    /// <param name="domainId">The <see cref="DomainId"/> value.</param>
    public static implicit operator string(DomainId domainId)
    {
        // Never returns null; the empty domain converts to an empty string.
        return domainId.ToString();
    }
    /// <summary>
    /// Converts a <see cref="string"/> to a <see cref="DomainId"/>.
    /// </summary>
    /// <param name="id">The <see cref="string"/> value.</param>
    public static implicit operator DomainId(string id)
    {
        // Any string is accepted without validation, including null, which then behaves as Empty.
        return new DomainId(id);
    }
    /// <summary>
    /// Indicates that two instances equal.
    /// </summary>
    /// <param name="domainId1">The first instance.</param>
    /// <param name="domainId2">The second instance.</param>
    public static bool operator ==(DomainId domainId1, DomainId domainId2)
    {
        return domainId1.Equals(domainId2);
    }
    /// <summary>
    /// Indicates that two instances do not equal.
    /// </summary>
    /// <param name="domainId1">The first instance.</param>
    /// <param name="domainId2">The second instance.</param>
    public static bool operator !=(DomainId domainId1, DomainId domainId2)
    {
        return !(domainId1 == domainId2);
    }
    // Private fields

    private readonly string _id;
}
