/*
 * Builds steps fluently: each setter stores its value and returns the same builder so calls chain.
 * AddStep builds the child at once and keeps only the finished step. Build then fixes name, state,
 * message, elapsed time, children and correlation id into a new step.
 */
using System.Diagnostics;

namespace Velletec.Deployment.Operational.Api.Installation.Models;

/// <summary>
/// Builds an <see cref="InstallationStep"/>. The step's time runs from the builder's creation to
/// <see cref="Build"/>; without an explicit state the step fails when one of its sub-steps failed.
/// </summary>
public class InstallationStepBuilder
{
    private readonly string _name;
    /// <summary>
    /// Timing starts at construction, so a step's time covers everything before Build, including
    /// its children's work.
    /// </summary>
    private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
    private readonly List<InstallationStep> _steps = new();
    private InstallationState? _state;
    private string _message = string.Empty;
    private string _correlationId;

    public InstallationStepBuilder(string name)
    {
        _name = name ?? throw new ArgumentNullException(nameof(name));
    }

    public InstallationStepBuilder WithMessage(string message)
    {
        _message = message;
        return this;
    }

    public InstallationStepBuilder WithCorrelationId(string correlationId)
    {
        _correlationId = correlationId;
        return this;
    }

    public InstallationStepBuilder AddStep(InstallationStepBuilder step)
    {
        // The child is built here, so its time and state freeze at this call; add a child only
        // after its work is done.
        _steps.Add((step ?? throw new ArgumentNullException(nameof(step))).Build());
        return this;
    }

    public InstallationStepBuilder Succeeded()
    {
        _state = InstallationState.Succeeded;
        return this;
    }

    public InstallationStepBuilder Failed()
    {
        _state = InstallationState.Failed;
        return this;
    }

    public InstallationStep Build()
    {
        // An explicit Succeeded or Failed call wins over the children. Without one, children
        // Succeeded and Failed give Failed, and no children give Succeeded.
        InstallationState state = _state
            ?? (_steps.Any(step => step.State == InstallationState.Failed) ? InstallationState.Failed : InstallationState.Succeeded);

        // Each call reads the running stopwatch, so a later Build reports a longer time. The step
        // copies the list, so later AddStep calls leave built steps unchanged.
        return new InstallationStep(_name, state, _message, _stopwatch.Elapsed, _steps, _correlationId);
    }
}
