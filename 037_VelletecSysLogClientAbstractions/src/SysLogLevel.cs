namespace Velletec.SysLog.Client.Abstractions;

/// <summary>
/// Syslog severities, ordered from most to least severe (0 to 7); a level is enabled when its value
/// does not exceed the configured one, so the order must not change.
/// </summary>
public enum SysLogLevel
{
    Emergency = 0,

    Alert = 1,

    Critical = 2,

    Error = 3,

    Warning = 4,

    Notice = 5,

    Information = 6,

    Debug = 7
}
