/*
 * Sex values; SwedishSsn derives Female or Male from birth-number parity.
 */
namespace Cosmos.Domain.Enums;

public enum Gender
{
    Unknown = 0,
    Female = 1,
    Male = 2
}
