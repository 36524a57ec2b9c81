/*
 * Each helper checks the logger for null, then calls Log with a fixed level and passes the other
 * arguments on unchanged.
 */
namespace Velletec.SysLog.Client.Abstractions;

/// <summary>
/// Level-named forms of <see cref="ISysLogger.Log"/>; each returns the entry's correlation id.
/// </summary>
public static class SysLoggerExtensions
{
    /// <summary>
    /// The returned id is whatever the logger's Log gives, so it may be CorrelationId.Empty.
    /// </summary>
    public static string LogError(this ISysLogger logger, string? message, Exception? exception = null,
        IEnumerable<KeyValuePair<string, string>>? context = null)
        => (logger ?? throw new ArgumentNullException(nameof(logger))).Log(SysLogLevel.Error, message, exception, context);

    public static string LogWarning(this ISysLogger logger, string? message, Exception? exception = null,
        IEnumerable<KeyValuePair<string, string>>? context = null)
        => (logger ?? throw new ArgumentNullException(nameof(logger))).Log(SysLogLevel.Warning, message, exception, context);
}
