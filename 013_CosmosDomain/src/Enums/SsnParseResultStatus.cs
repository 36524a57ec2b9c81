/*
 * SSN parse outcomes; SwedishSsn.Parse returns every value here except UnsupportedCulture.
 */
namespace Cosmos.Domain.Enums;

public enum SsnParseResultStatus
{
    Success = 0,
    NullOrEmpty = 1,
    InvalidFormat = 2,
    InvalidDate = 3,
    InvalidCheckDigit = 4,
    TemporaryNotAllowed = 5,
    UnsupportedCulture = 6
}
