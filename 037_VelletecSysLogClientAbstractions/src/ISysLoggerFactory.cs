namespace Velletec.SysLog.Client.Abstractions;

/// <summary>
/// Creates loggers; null arguments fall back to the configured defaults.
/// </summary>
public interface ISysLoggerFactory
{
    ISysLogger CreateLogger(SysLogFacility? facility, string? source, string? domainId);

    ISysLoggerBuilder CreateLoggerBuilder(SysLogFacility? facility, string? source, string? domainId);
}
