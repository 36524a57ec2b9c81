namespace Velletec.SysLog.Client.Abstractions;

/// <summary>
/// Accumulates context entries for the logger it builds.
/// </summary>
public interface ISysLoggerBuilder
{
    ISysLoggerBuilder AddContext(string key, string value);

    ISysLogger Build();
}
