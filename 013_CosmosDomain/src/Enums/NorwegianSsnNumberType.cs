namespace Cosmos.Domain.Enums;

/// <summary>
/// Values are implicit and follow declaration order, so inserting a member shifts the ones after
/// it.
/// </summary>
public enum NorwegianSsnNumberType
{
    /// <summary>
    /// A unique Birth Number assigned at birth or when a person gains registered residence.
    /// </summary>
    Birth,

    /// <summary>
    /// A D-number is a temporary identification number for individuals in Norway, assigned when a
    /// standard Norwegian birth/social security number is unavailable. It is used by foreigners
    /// residing in Norway or working there, tax purposes, and includes individuals without
    /// permanent residence.
    /// </summary>
    D,

    H,

    Fh
}
