using System;
using Cosmos.Domain.Enums;

namespace Cosmos.Domain.Exceptions;

/// <summary>
/// The exception that is thrown when a HSA-id is invalid.
/// </summary>
public class InvalidHsaIdException : InvalidPersonIdException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidHsaIdException"/> class.
    /// </summary>
    /// <param name="invalidValue">The invalid HSA-id.</param>
    /// <param name="status">The status for the HSA-id validation.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public InvalidHsaIdException(
        string invalidValue, HsaIdParseResultStatus status, Exception innerException = default)
        : base(invalidValue, MapToPersonIdStatus(status), GetMessage(status), innerException)
    {
        HsaIdStatus = status;
    }

    /// <summary>
    /// Gets the HSA-id status.
    /// </summary>
    public HsaIdParseResultStatus HsaIdStatus { get; }

    /// <summary>
    /// HSA statuses without a person-ID counterpart fall back to InvalidFormat. HsaIdStatus keeps
    /// the exact value.
    /// </summary>
    private static PersonIdParseResultStatus MapToPersonIdStatus(HsaIdParseResultStatus status)
    {
        return status switch
        {
            HsaIdParseResultStatus.Success => PersonIdParseResultStatus.Success,
            HsaIdParseResultStatus.NullOrEmpty => PersonIdParseResultStatus.NullOrEmpty,
            HsaIdParseResultStatus.InvalidFormat => PersonIdParseResultStatus.InvalidFormat,
            _ => PersonIdParseResultStatus.InvalidFormat
        };
    }

    private static string GetMessage(HsaIdParseResultStatus status)
    {
        return status switch
        {
            HsaIdParseResultStatus.NullOrEmpty => "Invalid HSA-id. The HSA-id is null or empty.",
            HsaIdParseResultStatus.InvalidFormat => "Invalid HSA-id. Invalid format.",
            _ => "Invalid HSA-id."
        };
    }
}
