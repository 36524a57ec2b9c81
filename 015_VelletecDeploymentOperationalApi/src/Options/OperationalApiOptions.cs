using Microsoft.Extensions.Diagnostics.HealthChecks;

using Velletec.Deployment.Operational.Api.Configuration;
using Velletec.Deployment.Operational.Api.Diagnostics;
using Velletec.Deployment.Operational.Api.Information;
using Velletec.Deployment.Operational.Api.Installation;

namespace Velletec.Deployment.Operational.Api.Options;

/// <summary>
/// Represents Operational API configurations.
/// </summary>
public class OperationalApiOptions
{
    /// <summary>
    /// This field never holds null after construction, because the constructor assigns a default
    /// and the property setter rejects null.
    /// </summary>
    private Func<IServiceProvider, HealthCheckService, IGetDiagnosticsQuery> _healthCheckGetDiagnosticsQueryFactory;
    
    /// <summary>
    /// Gets or sets a flag indicating whether or not the Operational API must combine the get diagnostics query with health checks.
    /// The result of combination is a general diagnostics.
    /// Default is <see langword="true"/>.
    /// </summary>
    public bool CombineGetDiagnosticsQueryWithHealthChecks { get; set; } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="OperationalApiOptions"/> class.
    /// This type is used to serve operational API.
    /// </summary>
    public OperationalApiOptions() =>
        HealthCheckGetDiagnosticsQueryFactory =
            (_, healthCheckService) => new HealthCheckGetDiagnosticsQuery(healthCheckService);

    #region Delete cached configurations command

    /// <summary>
    /// Sets the factory for the command to delete cached configurations corresponding to the supported domains.
    /// Alternatively, the command itself can be assigned via the appropriate setter.
    /// </summary>
    public IDeleteCachedConfigurationsCommand DeleteCachedConfigurationsCommand
    {
        // Assigning an instance wraps it in a factory that returns that same object on every call,
        // so it is shared across all requests. Assigning null clears the factory so the
        // post-configure default applies.
        set => DeleteCachedConfigurationsCommandFactory =
            value != null ? _ => value : null;
    }

    /// <summary>
    /// Gets or sets the factory to use for creating a command that deletes cached configurations corresponding to the supported domains instances.
    /// </summary>
    public Func<IServiceProvider, IDeleteCachedConfigurationsCommand> DeleteCachedConfigurationsCommandFactory { get; set; }

    #endregion

    #region Get application information query

    /// <summary>
    /// Sets the factory for the application information query.
    /// Alternatively, the query itself can be assigned via the appropriate setter.
    /// </summary>
    public IGetApplicationInformationQuery GetApplicationInformationQuery
    {
        // An assigned instance becomes a factory that always returns that object; null resets the
        // factory so the default lookup is used.
        set => GetApplicationInformationQueryFactory =
            value != null ? _ => value : null;
    }

    /// <summary>
    /// Gets or sets the factory to use for creating a query that gets the application information.
    /// </summary>
    public Func<IServiceProvider, IGetApplicationInformationQuery> GetApplicationInformationQueryFactory { get; set; }

    #endregion

    #region Get diagnostics query

    /// <summary>
    /// Sets the factory for the application diagnostics query.
    /// Alternatively, the query itself can be assigned via the appropriate setter.
    /// </summary>
    public IGetDiagnosticsQuery GetDiagnosticsQuery
    {
        // An assigned instance is reused for every call; null clears the factory so the
        // post-configure step falls back to the container or the empty query.
        set => GetDiagnosticsQueryFactory =
            value != null ? _ => value : null;
    }

    /// <summary>
    /// Gets or sets the factory to use for creating a query that gets the application diagnostics.
    /// </summary>
    public Func<IServiceProvider, IGetDiagnosticsQuery> GetDiagnosticsQueryFactory { get; set; }

    #endregion

    #region Health check get diagnostics query

    /// <summary>
    /// Gets or sets the factory to use for creating a query that gets the application diagnostics using health check service.
    /// </summary>
    public Func<IServiceProvider, HealthCheckService, IGetDiagnosticsQuery> HealthCheckGetDiagnosticsQueryFactory
    {
        get => _healthCheckGetDiagnosticsQueryFactory;
        // Null is rejected here because post-configure invokes this factory without a null check
        // whenever health checks are combined. Disabling the combination is done through the flag
        // instead.
        set => _healthCheckGetDiagnosticsQueryFactory = value ?? throw new ArgumentNullException(nameof(value));
    }

    #endregion
    
    #region Perform installation command

    /// <summary>
    /// Sets the factory for the application perform installation command.
    /// Alternatively, the command itself can be assigned via the appropriate setter.
    /// </summary>
    public IPerformInstallationCommand PerformInstallationCommand
    {
        // An assigned instance is returned on every call; null clears the factory so the container
        // or the empty command is used.
        set => PerformInstallationCommandFactory =
            value != null ? _ => value : null;
    }

    /// <summary>
    /// Gets or sets the factory to use for creating a command that performs application installation steps.
    /// </summary>
    public Func<IServiceProvider, IPerformInstallationCommand> PerformInstallationCommandFactory { get; set; }

    #endregion
}
