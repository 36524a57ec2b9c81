using System;
using Cosmos.Domain.Enums;

namespace Cosmos.Domain.Exceptions;

/// <summary>
/// The exception that is thrown when a person ID (e.g. SSN, HSA-id etc.) is invalid.
/// </summary>
public class InvalidPersonIdException : ArgumentException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidPersonIdException"/> class.
    /// </summary>
    /// <param name="invalidValue">The invalid value.</param>
    /// <param name="status">The parse result status.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public InvalidPersonIdException(
        string invalidValue, PersonIdParseResultStatus status, Exception innerException = default)
        : this(invalidValue, status, GetMessage(status), innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidPersonIdException"/> class.
    /// </summary>
    /// <param name="invalidValue">The invalid value.</param>
    /// <param name="status">The parse result status.</param>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    protected InvalidPersonIdException(
        string invalidValue, PersonIdParseResultStatus status, string message, Exception innerException = default)
        : base(message, innerException)
    {
        InvalidValue = invalidValue;
        Status = status;
    }

    /// <summary>
    /// Gets the invalid value.
    /// </summary>
    public string InvalidValue { get; }

    /// <summary>
    /// Gets the status.
    /// </summary>
    public PersonIdParseResultStatus Status { get; }

    /// <summary>
    /// Success and any unlisted status get the generic message.
    /// </summary>
    private static string GetMessage(PersonIdParseResultStatus status)
    {
        return status switch
        {
            PersonIdParseResultStatus.NullOrEmpty => "Invalid person ID. The person ID is null or empty.",
            PersonIdParseResultStatus.InvalidFormat => "Invalid person ID. Invalid format.",
            PersonIdParseResultStatus.UnsupportedCulture => "Invalid person ID. The person ID is not supported for the current culture.",
            _ => "Invalid person ID."
        };
    }
}
