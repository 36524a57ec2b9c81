namespace Velletec.Deployment.Operational.Api.Configuration.Models;

/// <summary>
/// The outcome of an operational command: whether it succeeded and a message telling why not.
/// </summary>
public class OperationResult
{
    /// <summary>
    /// A successful result with an empty message.
    /// </summary>
    public static OperationResult Success => new(true, string.Empty);

    public OperationResult(bool success, string message)
    {
        Succeeded = success;
        Message = message ?? string.Empty;
    }

    public bool Succeeded { get; }

    public string Message { get; }
}
