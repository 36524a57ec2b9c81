namespace Velletec.Deployment.Operational.Api.Diagnostics.Models;

/// <summary>
/// Builds a <see cref="DiagnosticsStep"/>; a step counts as operational until it is marked otherwise.
/// </summary>
public class DiagnosticsStepBuilder
{
    private readonly string _name;
    private readonly List<string> _messages;
    private bool _isOperational = true;
    private string _description = string.Empty;
    private string _hint = string.Empty;
    private DateTime _timeStamp = DateTime.Now;

    public DiagnosticsStepBuilder(string name, IEnumerable<string> messages)
    {
        _name = name ?? throw new ArgumentNullException(nameof(name));
        _messages = new List<string>(messages ?? throw new ArgumentNullException(nameof(messages)));
    }

    public DiagnosticsStepBuilder AddMessage(string message)
    {
        _messages.Add(message);
        return this;
    }

    public DiagnosticsStepBuilder AddMessages(IEnumerable<string> messages)
    {
        _messages.AddRange(messages ?? throw new ArgumentNullException(nameof(messages)));
        return this;
    }

    public DiagnosticsStepBuilder WithDescription(string description)
    {
        _description = description;
        return this;
    }

    public DiagnosticsStepBuilder WithHint(string hint)
    {
        _hint = hint;
        return this;
    }

    public DiagnosticsStepBuilder WithTimeStamp(DateTime timeStamp)
    {
        _timeStamp = timeStamp;
        return this;
    }

    public DiagnosticsStepBuilder Succeeded(bool succeeded = true)
    {
        _isOperational = succeeded;
        return this;
    }

    public DiagnosticsStepBuilder Failed() => Succeeded(false);

    public DiagnosticsStep Build() =>
        new(_name, _isOperational, _messages, _description, _hint, _timeStamp);
}
