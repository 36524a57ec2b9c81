/*
 * Item outcome codes: Unknown as the default zero, Succeeded, a generic Failed and four specific
 * failure reasons.
 */
namespace Velletec.MetaService.Client.Sources.Models
{
    internal enum ItemResult
    {
        Unknown,
        Succeeded,
        Failed,
        Failed_AlreadyExists,
        Failed_DoesNotExist,
        Failed_DataValidation,
        Failed_ReferenceValidation
    }
}
