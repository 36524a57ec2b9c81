using System;
using Cosmos.Domain.Enums;

namespace Cosmos.Domain.Exceptions;

/// <summary>
/// The exception that is thrown when a SSN is invalid.
/// </summary>
public class InvalidSsnException : InvalidPersonIdException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidSsnException"/> class.
    /// </summary>
    /// <param name="invalidValue">The invalid SSN.</param>
    /// <param name="status">The status for the SSN validation.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public InvalidSsnException(
        string invalidValue, SsnParseResultStatus status, Exception innerException = default)
        : base(invalidValue, MapToPersonIdStatus(status), GetMessage(status), innerException)
    {
        SsnStatus = status;
    }

    /// <summary>
    /// Gets the SSN status.
    /// </summary>
    public SsnParseResultStatus SsnStatus { get; }

    /// <summary>
    /// InvalidDate, InvalidCheckDigit and TemporaryNotAllowed have no person-ID counterpart and map
    /// to InvalidFormat.
    /// </summary>
    private static PersonIdParseResultStatus MapToPersonIdStatus(SsnParseResultStatus status)
    {
        return status switch
        {
            SsnParseResultStatus.Success => PersonIdParseResultStatus.Success,
            SsnParseResultStatus.NullOrEmpty => PersonIdParseResultStatus.NullOrEmpty,
            SsnParseResultStatus.InvalidFormat => PersonIdParseResultStatus.InvalidFormat,
            SsnParseResultStatus.UnsupportedCulture => PersonIdParseResultStatus.UnsupportedCulture,
            _ => PersonIdParseResultStatus.InvalidFormat
        };
    }

    private static string GetMessage(SsnParseResultStatus status)
    {
        return status switch
        {
            SsnParseResultStatus.NullOrEmpty => "Invalid SSN. The SSN is null or empty.",
            SsnParseResultStatus.InvalidFormat => "Invalid SSN. Invalid format.",
            SsnParseResultStatus.InvalidDate => "Invalid SSN. Invalid date.",
            SsnParseResultStatus.InvalidCheckDigit => "Invalid SSN. Invalid check digit(s).",
            SsnParseResultStatus.TemporaryNotAllowed => "Invalid SSN. Temporary SSN not allowed.",
            SsnParseResultStatus.UnsupportedCulture => "Invalid SSN. The SSN is not supported for the current culture.",
            _ => "Invalid SSN."
        };
    }
}
