namespace Velletec.Deployment.Operational.Api.Diagnostics.Models;

/// <summary>
/// One checked item of a diagnostics run.
/// </summary>
public class DiagnosticsStep
{
    public DiagnosticsStep(string name, bool isOperational, IEnumerable<string> messages, string description,
        string hint, DateTime timeStamp)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        IsOperational = isOperational;
        Messages = (messages ?? throw new ArgumentNullException(nameof(messages))).ToList();
        Description = description ?? string.Empty;
        Hint = hint ?? string.Empty;
        TimeStamp = timeStamp;
    }

    public string Name { get; }

    public bool IsOperational { get; }

    public IReadOnlyList<string> Messages { get; }

    public string Description { get; }

    public string Hint { get; }

    public DateTime TimeStamp { get; }
}
