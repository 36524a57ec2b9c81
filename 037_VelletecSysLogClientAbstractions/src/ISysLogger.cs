namespace Velletec.SysLog.Client.Abstractions;

/// <summary>
/// Logger bound to a facility, source, domain and context.
/// </summary>
public interface ISysLogger
{
    /// <summary>
    /// A builder that starts from this logger's settings and context.
    /// </summary>
    ISysLoggerBuilder BuildUpon();

    bool IsEnabled(SysLogLevel logLevel);

    /// <summary>
    /// Writes one entry and returns its correlation id, or <see cref="CorrelationId.Empty"/> when
    /// the level is not enabled.
    /// </summary>
    string Log(
        SysLogLevel logLevel,
        string? message,
        Exception? exception,
        IEnumerable<KeyValuePair<string, string>>? context = null
    );
}

/// <summary>
/// Logger whose source is the full name of <typeparamref name="T"/>.
/// </summary>
public interface ISysLogger<out T> : ISysLogger
{
}
