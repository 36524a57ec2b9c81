namespace Velletec.SysLog.Client.Abstractions;

/// <summary>
/// Correlation ids tie a logged entry to what the caller reports; Empty means nothing was logged.
/// </summary>
public static class CorrelationId
{
    public static readonly string Empty = string.Empty;

    public static string NewCorrelationId() => Guid.NewGuid().ToString("N");
}
