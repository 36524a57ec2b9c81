/*
 * Both helpers check the factory for null and pass a null facility, which the factory then
 * replaces with its configured default; domainId defaults to null too.
 */
namespace Velletec.SysLog.Client.Abstractions;

/// <summary>
/// Short forms that leave the facility to the configured default.
/// </summary>
public static class SysLoggerFactoryExtensions
{
    public static ISysLogger CreateLogger(this ISysLoggerFactory factory, string? source, string? domainId = null)
        => (factory ?? throw new ArgumentNullException(nameof(factory))).CreateLogger(null, source, domainId);

    public static ISysLoggerBuilder CreateLoggerBuilder(this ISysLoggerFactory factory, string? source, string? domainId = null)
        => (factory ?? throw new ArgumentNullException(nameof(factory))).CreateLoggerBuilder(null, source, domainId);
}
