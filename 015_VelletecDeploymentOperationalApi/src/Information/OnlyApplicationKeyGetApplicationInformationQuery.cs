using Velletec.Deployment.Operational.Api.Information.Models;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.Deployment.Operational.Api.Information;

/// <summary>
/// Represents the get application information query implementation that gets only the application key from the configuration manager.
/// </summary>
public class OnlyApplicationKeyGetApplicationInformationQuery
    : IGetApplicationInformationQuery
{
    private readonly IConfigurationManager _configurationManager;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="OnlyApplicationKeyGetApplicationInformationQuery"/> class.
    /// This type is used to get the application key only.
    /// </summary>
    /// <param name="configurationManager">
    /// Configuration manager to get application key from.
    /// </param>
    public OnlyApplicationKeyGetApplicationInformationQuery(IConfigurationManager configurationManager)
    {
        _configurationManager = configurationManager
            ?? throw new ArgumentNullException(nameof(configurationManager));
    }
    
    /// <inheritdoc/>
    public Task<ApplicationInformation> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        // Only the application key is reported; the name, version and description are empty and no
        // assemblies are listed, so no reflection is done here.
        var appSettings = new List<AppSetting>() { new("ApplicationKey", _configurationManager.ApplicationKey) };
        return
            Task.FromResult(
                new ApplicationInformation(string.Empty, string.Empty, string.Empty, string.Empty,
                    Enumerable.Empty<AssemblyInfo>(), appSettings));
    }
}
