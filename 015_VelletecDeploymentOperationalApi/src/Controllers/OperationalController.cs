/*
 * Exposes HTTP endpoints under api/v1/operational for clearing cached configurations, reading
 * application information, running diagnostics and performing an installation. Each endpoint
 * builds its command or query on every call through a factory delegate held in
 * OperationalApiOptions, passing the request's service provider, so the options decide which
 * implementation, and which decorators, handle the call. Optional domain and mode query values are
 * normalised before the call, and the request-aborted token is passed on as the cancellation
 * token.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Velletec.Deployment.Operational.Api.Configuration;
using Velletec.Deployment.Operational.Api.Configuration.Models;
using Velletec.Deployment.Operational.Api.Diagnostics;
using Velletec.Deployment.Operational.Api.Diagnostics.Models;
using Velletec.Deployment.Operational.Api.Information;
using Velletec.Deployment.Operational.Api.Information.Models;
using Velletec.Deployment.Operational.Api.Installation;
using Velletec.Deployment.Operational.Api.Installation.Models;
using Velletec.Deployment.Operational.Api.Options;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.Deployment.Operational.Api.Controllers;

/// <summary>
/// No authorization is demanded for any action, and every response is marked not to be cached or
/// stored.
/// </summary>
[ApiController]
[AllowAnonymous]
[ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
[Route("api/v1/operational")]
public class OperationalController : ControllerBase
{
    /// <summary>
    /// Maps the mode query value to a DiagnosticsMode, ignoring case, with several aliases per
    /// mode: "install" gives Infrastructure, and "e2e" or "full" give EndToEnd.
    /// </summary>
    private static readonly IReadOnlyDictionary<String, DiagnosticsMode> DiagnosticsModes =
        new Dictionary<String, DiagnosticsMode>(StringComparer.OrdinalIgnoreCase)
        {
            {nameof(DiagnosticsMode.Ping), DiagnosticsMode.Ping},
            {nameof(DiagnosticsMode.Infrastructure), DiagnosticsMode.Infrastructure},
            {"Install", DiagnosticsMode.Infrastructure},
            {nameof(DiagnosticsMode.Application), DiagnosticsMode.Application},
            {"E2E", DiagnosticsMode.EndToEnd},
            {nameof(DiagnosticsMode.EndToEnd), DiagnosticsMode.EndToEnd},
            {"Full", DiagnosticsMode.EndToEnd}
        };

    private readonly OperationalApiOptions _options;

    public OperationalController(IOptions<OperationalApiOptions> options)
    {
        // Only the options value is kept; a null options wrapper and a null Value both throw.
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
    }

    /// <summary>
    /// Each read calls the factory anew with the request's services, so these properties are only
    /// usable inside an action, where HttpContext is set.
    /// </summary>
    private IDeleteCachedConfigurationsCommand DeleteCachedConfigurationsCommand => _options.DeleteCachedConfigurationsCommandFactory(HttpContext.RequestServices);

    private IGetApplicationInformationQuery GetApplicationInformationQuery => _options.GetApplicationInformationQueryFactory(HttpContext.RequestServices);

    private IGetDiagnosticsQuery GetDiagnosticsQuery => _options.GetDiagnosticsQueryFactory(HttpContext.RequestServices);

    private IPerformInstallationCommand PerformInstallationCommand => _options.PerformInstallationCommandFactory(HttpContext.RequestServices);

    [HttpDelete("cached-configurations")]
    public Task<OperationResult> DeleteCachedConfigurations([FromQuery(Name = "domain")] String? domainId = null)
    {
        // An empty domain query value is passed on as null, the same as an absent one.
        if (String.IsNullOrEmpty(domainId))
            return DeleteCachedConfigurationsCommand.ExecuteAsync(null, HttpContext.RequestAborted);

        return DeleteCachedConfigurationsCommand.ExecuteAsync(domainId, HttpContext.RequestAborted);
    }

    [HttpGet("application-informations")]
    public Task<ApplicationInformation> GetApplicationInformation()
    {
        return GetApplicationInformationQuery.ExecuteAsync();
    }

    [HttpGet("diagnostics")]
    public Task<DiagnosticsResult> GetDiagnostics(
        [FromQuery(Name = "domain")] String? domainId = null,
        [FromQuery(Name = "mode")] String? mode = null)
    {
        // Example: mode=Full gives EndToEnd; an absent mode becomes the empty string, which is no
        // key, so Application is used; mode=xyz also gives Application.
        var diagnosticsMode = DiagnosticsModes.GetValueOrDefault(mode ?? String.Empty, DiagnosticsMode.Application);

        // Without a domain the query's own default is used for domainId.
        if (String.IsNullOrEmpty(domainId))
            return GetDiagnosticsQuery.ExecuteAsync(diagnosticsMode, cancellationToken: HttpContext.RequestAborted);

        return GetDiagnosticsQuery.ExecuteAsync(diagnosticsMode, domainId, HttpContext.RequestAborted);
    }

    [HttpPost("install")]
    public Task<InstallationResult> PerformInstallation(
        [FromQuery(Name = "domain")] String? domainId = null,
        [FromBody] InstallationParameters? parameters = null)
    {
        // A missing request body yields default installation parameters rather than null.
        parameters ??= new InstallationParameters();

        if (String.IsNullOrEmpty(domainId))
            return PerformInstallationCommand.ExecuteAsync(parameters, cancellationToken: HttpContext.RequestAborted);

        return PerformInstallationCommand.ExecuteAsync(parameters, domainId, HttpContext.RequestAborted);
    }
}
