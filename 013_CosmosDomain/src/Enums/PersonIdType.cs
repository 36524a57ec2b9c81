/*
 * Kinds of person ID: HSA-id or SSN, numbered zero and one.
 */
namespace Cosmos.Domain.Enums;

public enum PersonIdType
{
    HsaId = 0,
    Ssn = 1
}
