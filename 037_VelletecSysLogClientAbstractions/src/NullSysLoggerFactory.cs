/*
 * Both factory methods hand out one shared object that is both logger and builder, so chained
 * builder calls stay on that object and nothing is ever written.
 */
namespace Velletec.SysLog.Client.Abstractions;

/// <summary>
/// Factory whose loggers write nothing and return <see cref="CorrelationId.Empty"/>.
/// </summary>
public sealed class NullSysLoggerFactory : ISysLoggerFactory
{
    public static readonly NullSysLoggerFactory Instance = new();

    private NullSysLoggerFactory()
    {
    }

    public ISysLogger CreateLogger(SysLogFacility? facility, string? source, string? domainId) => NullSysLogger.Instance;

    public ISysLoggerBuilder CreateLoggerBuilder(SysLogFacility? facility, string? source, string? domainId) => NullSysLogger.Instance;

    /// <summary>
    /// Because it implements both interfaces, AddContext, Build and BuildUpon can all return this,
    /// so a call like CreateLoggerBuilder(...).AddContext(k, v).Build() ends on the same instance.
    /// </summary>
    private sealed class NullSysLogger : ISysLogger, ISysLoggerBuilder
    {
        public static readonly NullSysLogger Instance = new();

        public ISysLoggerBuilder AddContext(string key, string value) => this;

        public ISysLogger Build() => this;

        public ISysLoggerBuilder BuildUpon() => this;

        /// <summary>
        /// Callers that check IsEnabled first never build their messages.
        /// </summary>
        public bool IsEnabled(SysLogLevel logLevel) => false;

        public string Log(SysLogLevel logLevel, string? message, Exception? exception,
            IEnumerable<KeyValuePair<string, string>>? context = null) => CorrelationId.Empty;
    }
}
