/*
 * PersonId holds a non-empty identifier string and a PersonIdType, and builds the concrete
 * identifier by looking at the region of the culture in the supplied options. Create and TryCreate
 * reject empty input, turn the options into SsnOptions and dispatch on the two-letter region name.
 * "NO" tries NorwegianSsn only. "SE" tries SwedishSsn and then HsaId. Any other region fails as
 * unsupported. Equality, hashing and ordering all compare Id ordinally and ignore case, so the
 * three agree with each other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Cosmos.Domain.Enums;
using Cosmos.Domain.Exceptions;

namespace Cosmos.Domain.ValueObjects;

public class PersonId : IEquatable<PersonId>, IComparable<PersonId>, IComparable
{
    /// <summary>
    /// The string is validated through Create, and then its Id and Type are copied by the private
    /// constructor. The resulting object is therefore a plain PersonId, not the subtype instance
    /// that Create returned.
    /// </summary>
    public PersonId(string id)
        : this(Create(id))
    {
    }

    public PersonId(string id, PersonIdOptions options)
        : this(Create(id, options))
    {
    }

    /// <summary>
    /// For subclasses: this constructor rejects only null or empty ids and does no format check.
    /// </summary>
    protected PersonId(string id, PersonIdType type)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new InvalidPersonIdException(id, PersonIdParseResultStatus.NullOrEmpty, null);
        }
        Id = id;
        Type = type;
    }

    private PersonId(PersonId personId) : this(personId.Id, personId.Type)
    {
    }

    public string Id { get; }

    public PersonIdType Type { get; }

    protected static CultureInfo CurrentCulture => CultureInfo.CurrentCulture;

    public static PersonId Create(string id) => Create(id, PersonIdOptions.Default);
    
    public static PersonId Create(string id, PersonIdOptions options)
    {
        // The empty check runs before the options null check. An empty id with null options
        // therefore throws InvalidPersonIdException, not ArgumentNullException.
        if (string.IsNullOrEmpty(id))
        {
            throw new InvalidPersonIdException(id, PersonIdParseResultStatus.NullOrEmpty, null);
        }

        ArgumentNullException.ThrowIfNull(options, nameof(options));

        if (TryCreate(id, options, out var personId))
        {
            return personId;
        }

        throw new ArgumentException($"The person ID is invalid or not supported for the culture '{options.Culture.Name}'.", nameof(id));
    }

    public static bool IsValid(string id) => TryCreate(id, out _);

    public static bool IsValid(string id, PersonIdOptions options) => TryCreate(id, options, out _);
    
    public static bool TryCreate(string id, [NotNullWhen(true)] out PersonId? personId) => TryCreate(id, PersonIdOptions.Default, out personId, out _);
    public static bool TryCreate(string id, PersonIdOptions options, [NotNullWhen(true)] out PersonId? personId) => TryCreate(id, options, out personId, out _);

    public static bool TryCreate(string id, PersonIdOptions options, [NotNullWhen(true)] out PersonId? personId, [NotNullWhen(false)] out InvalidPersonIdException? exception)
    {
        // The out value stays null on every failure path, which matches the NotNullWhen(true)
        // contract.
        personId = null;

        if (string.IsNullOrEmpty(id))
        {
            exception = new InvalidPersonIdException(id, PersonIdParseResultStatus.NullOrEmpty, null);
            return false;
        }

        // The invariant culture maps to an empty region name, which falls to the default case and
        // reports UnsupportedCulture.
        var twoLetterRegionName = GetTwoLetterRegionName(options.Culture);

        // An SsnOptions instance is passed through as is, and any other options are converted.
        var ssnOptions = options as SsnOptions ?? SsnOptions.CreateFrom(options);

        switch (twoLetterRegionName)
        {
            case "NO":
                if (NorwegianSsn.TryCreate(id, ssnOptions, out NorwegianSsn norwegianSsn))
                {
                    personId = norwegianSsn;
                    exception = null;
                    return true;
                }
                exception = new InvalidPersonIdException(id, PersonIdParseResultStatus.InvalidFormat, null);
                // Norway returns at this point, so an HSA id is never tried for the "NO" region.
                return false;
            case "SE":
                if (SwedishSsn.TryCreate(id, ssnOptions, out SwedishSsn swedishSsn))
                {
                    personId = swedishSsn;
                    exception = null;
                    return true;
                }
                // Breaking out of the switch lets a Swedish culture fall back to HsaId. For
                // example, an sv-SE id that is not a valid Swedish SSN is tried as an HSA id next.
                break;
            default:
                exception = new InvalidPersonIdException(id, PersonIdParseResultStatus.UnsupportedCulture, null);
                return false;
        }

        if (HsaId.TryCreate(id, out HsaId hsaId))
        {
            personId = hsaId;
            exception = null;
            return true;
        }

        exception = new InvalidPersonIdException(id, PersonIdParseResultStatus.InvalidFormat, null);
        return false;
    }

    public int CompareTo(object? obj)
    {
        // Null sorts before any instance, so this instance compares greater.
        if (obj == null)
        {
            return 1;
        }

        if (ReferenceEquals(this, obj))
        {
            return 0;
        }

        if(obj is not PersonId other)
        {
            throw new ArgumentException("Object must be of type PersonId.");
        }

        return CompareTo(other);
    }
    
    public int CompareTo(PersonId? other)
    {
        if (ReferenceEquals(this, other))
        {
            return 0;
        }
        
        if (other is null)
        {
            return 1;
        }

        // For example, "ab" against "AB" gives 0, the same result Equals and GetHashCode give.
        return string.Compare(Id, other.Id, StringComparison.OrdinalIgnoreCase);
    }
    
    public bool Equals(PersonId? other)
    {
        if(other is null)
        {
            return false;
        }

        return ReferenceEquals(this, other) || string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        
        if(obj is not PersonId other)
        {
            return false;
        }

        return Equals(other);
    }

    /// <summary>
    /// Uses the same case-insensitive comparer as Equals, so ids that are equal always hash alike.
    /// </summary>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Id);

    public override string ToString() => Id;

    protected static string GetTwoLetterRegionName(CultureInfo culture) =>
        CultureInfo.InvariantCulture.Equals(culture)
            ? string.Empty
            : new RegionInfo(culture.Name).TwoLetterISORegionName;

    /// <summary>
    /// Turns a digit character into its value. For example, '7' minus '0' gives 7.
    /// </summary>
    protected static int ToInt(char c) => c - '0';

    protected static int ToInt(string s) => int.Parse(s);

    /// <summary>
    /// Runs the full validating constructor, so converting an invalid string throws.
    /// </summary>
    public static implicit operator PersonId(string id) => new(id);

    public static implicit operator string(PersonId personId) => personId.Id;

    /// <summary>
    /// The static object.Equals handles nulls on either side and otherwise calls the overridden
    /// Equals.
    /// </summary>
    public static bool operator ==(PersonId? left, PersonId? right) => Equals(left, right);

    public static bool operator !=(PersonId? left, PersonId? right) => !Equals(left, right);

    /// <summary>
    /// Comparer&lt;PersonId&gt;.Default orders null below any instance and otherwise uses
    /// CompareTo(PersonId).
    /// </summary>
    public static bool operator <(PersonId? left, PersonId? right) => Comparer<PersonId>.Default.Compare(left, right) < 0;

    public static bool operator >(PersonId? left, PersonId? right) => Comparer<PersonId>.Default.Compare(left, right) > 0;

    public static bool operator <=(PersonId? left, PersonId? right) => Comparer<PersonId>.Default.Compare(left, right) <= 0;

    public static bool operator >=(PersonId? left, PersonId? right) => Comparer<PersonId>.Default.Compare(left, right) >= 0;
}
