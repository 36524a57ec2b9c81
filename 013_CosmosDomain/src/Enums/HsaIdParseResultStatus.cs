/*
 * Outcomes of HSA-id parsing; InvalidHsaIdException maps each onto PersonIdParseResultStatus.
 */
namespace Cosmos.Domain.Enums;

public enum HsaIdParseResultStatus
{
    Success = 0,
    NullOrEmpty = 1,
    InvalidFormat = 2
}
