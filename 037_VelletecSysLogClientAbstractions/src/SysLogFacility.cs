namespace Velletec.SysLog.Client.Abstractions;

/// <summary>
/// Facility categories an entry is filed under.
/// </summary>
public enum SysLogFacility
{
    Application,

    System,

    Security,

    Integration,

    Diagnostics,

    Billing
}
