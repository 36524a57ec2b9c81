/*
 * Outcome codes for a modification result: Unknown is zero and Succeeded is one, while the other
 * values are failure variants.
 */
namespace Velletec.MetaService.Client.Abstractions
{
    public enum ModifiedConfigurationStatus
    {
        Unknown = 0,
        Succeeded = 1,
        Failed = 2,
        FailedAlreadyExists = 3,
        FailedDoesNotExist = 4,
        FailedDataValidation = 5,
        FailedReferenceValidation = 6,
    }
}
