namespace Velletec.Deployment.Operational.Api.Installation.Models;

/// <summary>
/// The request body of an installation: named values handed on to the installation command.
/// </summary>
public class InstallationParameters
{
    public IDictionary<string, string> Values { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}
