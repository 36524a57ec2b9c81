/*
 * Generic person-ID parse outcomes that the HSA-id and SSN statuses map onto.
 */
namespace Cosmos.Domain.Enums;

public enum PersonIdParseResultStatus
{
    Success = 0,
    NullOrEmpty = 1,
    InvalidFormat = 2,
    UnsupportedCulture = 3
}
