namespace Velletec.Deployment.Operational.Api.Diagnostics.Models;

/// <summary>
/// How deep the diagnostics go; each mode selects the health checks tagged with its name.
/// </summary>
public enum DiagnosticsMode
{
    Ping,
    Infrastructure,
    Application,
    EndToEnd
}
