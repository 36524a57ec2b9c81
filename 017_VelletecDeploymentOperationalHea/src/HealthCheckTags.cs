namespace Velletec.Deployment.Operational.HealthChecks;

/// <summary>
/// Central definition of health check tags so that producers and endpoints agree on the same vocabulary.
/// </summary>
public static class HealthCheckTags
{
    /// <summary>
    /// Tag for simple liveness / ping checks that only need to confirm that the process is up.
    /// </summary>
    public const string Ping = "ping";

    /// <summary>
    /// Tag for checks that validate infrastructure, such as MetaService connectivity.
    /// </summary>
    public const string Infrastructure = "infrastructure";

    /// <summary>
    /// Tag for application-level checks that may depend on configuration or deployed resources.
    /// </summary>
    public const string Application = "application";

    /// <summary>
    /// Tag for end-to-end checks that combine infrastructure and application concerns.
    /// </summary>
    public const string EndToEnd = "end-to-end";
}
