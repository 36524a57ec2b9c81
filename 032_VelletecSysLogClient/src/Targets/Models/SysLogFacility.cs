/*
 * Facility categories numbered 0 to 5 in declaration order, with Application first.
 */
namespace Velletec.SysLog.Client.Targets.Models
{
    internal enum SysLogFacility
    {
        Application,
        
        System,

        Security,
        
        Integration,
        
        Diagnostics,

        Billing
    }
}
